// Stand-in for the engine's device and platform services: Time, Input, Screen, SystemInfo,
// PlayerPrefs (kept in memory), Application, Debug, Resources, WWW and the Android Java bridge.
// The device is state that the host sets; one-frame input events are cleared after each frame.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float time { get; internal set; }
    }

    public static class Input
    {
        public static readonly HashSet<string> keysDown = new HashSet<string>();
        public static readonly HashSet<int> mouseButtonsDown = new HashSet<int>();
        public static readonly HashSet<int> mouseButtonsUp = new HashSet<int>();
        public static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        public static Touch[] touches { get; set; } = new Touch[0];
        public static Gyroscope gyro { get; private set; } = new Gyroscope();
        public static Compass compass { get; private set; } = new Compass();

        public static bool GetKeyDown(string name) { return keysDown.Contains(name); }
        public static bool GetMouseButtonDown(int button) { return mouseButtonsDown.Contains(button); }
        public static bool GetMouseButtonUp(int button) { return mouseButtonsUp.Contains(button); }

        public static float GetAxis(string axisName)
        {
            float value;
            // An axis missing from axes reads as 0 here, whereas Unity throws for an axis that is
            // not set up in its input settings.
            return axes.TryGetValue(axisName, out value) ? value : 0;
        }

        internal static void EndFrame()
        {
            keysDown.Clear();
            mouseButtonsDown.Clear();
            mouseButtonsUp.Clear();
            touches = new Touch[0];
        }

        internal static void Reset()
        {
            EndFrame();
            axes.Clear();
            gyro = new Gyroscope();
            compass = new Compass();
        }
    }

    public struct Touch
    {
        public TouchPhase phase { get; set; }
        public Vector2 position { get; set; }
    }

    public enum TouchPhase
    {
        Began,
        Moved,
        Stationary,
        Ended,
        Canceled
    }

    public class Gyroscope
    {
        public bool enabled { get; set; }
    }

    public class Compass
    {
        public bool enabled { get; set; }
        public float magneticHeading { get; set; }
    }

    public enum DeviceOrientation
    {
        Unknown,
        Portrait,
        LandscapeLeft
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int sleepTimeout { get; set; }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
    }

    public static class SystemInfo
    {
        public static string deviceModel { get; set; }
        public static int systemMemorySize { get; set; }
        public static bool supportsLocationService { get; set; }
        public static bool supportsGyroscope { get; set; }

        static SystemInfo() { Reset(); }

        internal static void Reset()
        {
            deviceModel = "Stand-in phone";
            systemMemorySize = 2048;
            supportsLocationService = false;
            supportsGyroscope = true;
        }
    }

    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> values = new Dictionary<string, object>();

        /// <summary>
        /// A key stored by SetString makes this cast throw here, whereas Unity's GetInt returns
        /// defaultValue for a key that holds another type.
        /// </summary>
        public static int GetInt(string key, int defaultValue = 0) { return values.ContainsKey(key) ? (int)values[key] : defaultValue; }
        public static void SetInt(string key, int value) { values[key] = value; }
        public static string GetString(string key, string defaultValue = "") { return values.ContainsKey(key) ? (string)values[key] : defaultValue; }
        public static void SetString(string key, string value) { values[key] = value; }
        public static void DeleteAll() { values.Clear(); }
        public static void Save() { }
    }

    public enum RuntimePlatform
    {
        WindowsEditor,
        IPhonePlayer,
        Android
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;
        public static readonly List<string> openedURLs = new List<string>();

        public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;
        public static bool isEditor { get; set; }
        public static int targetFrameRate { get; set; }
        public static bool quitRequested { get; private set; }
        public static bool isLoadingLevel { get { return Engine.loading; } }

        public static void LoadLevel(string name) { Engine.RequestLoad(name); }
        public static AsyncOperation LoadLevelAsync(int index) { return Engine.RequestLoad(index); }
        public static void OpenURL(string url) { openedURLs.Add(url); }
        public static void Quit() { quitRequested = true; }

        internal static void Log(string message, LogType type)
        {
            if (logMessageReceived != null)
                logMessageReceived(message, Environment.StackTrace, type);
        }

        internal static void Reset()
        {
            platform = RuntimePlatform.Android;
            isEditor = false;
            quitRequested = false;
            openedURLs.Clear();
            logMessageReceived = null;
        }
    }

    public enum LogType
    {
        Error,
        Assert,
        Warning,
        Log,
        Exception
    }

    public static class Debug
    {
        public static void Log(object message) { Write("" + message, LogType.Log); }
        /// <summary>
        /// The text passed to logMessageReceived carries an "Error: " prefix here; Unity passes the
        /// message as given and marks it only by its LogType.
        /// </summary>
        public static void LogError(object message) { Write("Error: " + message, LogType.Error); }
        public static void LogException(Exception exception) { Write("Exception: " + exception, LogType.Exception); }

        static void Write(string message, LogType type)
        {
            Console.WriteLine(message);
            Application.Log(message, type);
        }
    }

    // What the project's Resources folders hold; the host adds assets, which leaves them out of the
    // scene as prefabs are.
    public static class Resources
    {
        static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        public static void Add(string path, Object asset)
        {
            var go = asset as GameObject;
            if (go != null)
                MakeAsset(go);
            assets[path] = asset;
        }

        static void MakeAsset(GameObject go)
        {
            go.asset = true;
            Engine.objects.Remove(go);
            foreach (var child in go.transform.children)
                MakeAsset(child.gameObject);
        }

        /// <summary>
        /// Any key that starts with path matches, so "a" also picks up "ab/x"; Unity loads only the
        /// assets in the folder or file at path.
        /// </summary>
        public static Object[] LoadAll(string path) { return assets.Where(a => a.Key.StartsWith(path)).Select(a => a.Value).ToArray(); }

        /// <summary>
        /// Nothing is unloaded here, unlike in Unity.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { readyFrame = Engine.frameCount }; }

        internal static void Reset() { assets.Clear(); }
    }

    // Loads an asset bundle from a file:// address; a missing file, or one that is not an asset
    // bundle, gives an error.
    public class WWW
    {
        public string error { get; private set; }

        /// <summary>
        /// The version is ignored, and nothing is downloaded or cached: the check runs at once
        /// against a local path, whereas Unity fetches the bundle over later frames and caches it
        /// by version.
        /// </summary>
        public static WWW LoadFromCacheOrDownload(string url, int version)
        {
            var www = new WWW();
            var path = url.StartsWith("file://") ? url.Substring(7) : url;
            if (!File.Exists(path))
                www.error = "Cannot load the asset bundle at " + url;
            else if (!Encoding.ASCII.GetString(File.ReadAllBytes(path).Take(7).ToArray()).Equals("UnityFS"))
                www.error = "The file at " + url + " is not an asset bundle";
            return www;
        }
    }

    // The Java bridge answers the static calls that the game makes, from the stand-in device.
    public class AndroidJavaObject : IDisposable
    {
        // The headset orientation that the SyvoNo bridge reports.
        public static Quaternion headsetOrientation = Quaternion.identity;
        public static float noiseFilter;

        public readonly string className;

        public AndroidJavaObject(string className) { this.className = className; }

        public void Dispose() { }

        public ReturnType GetStatic<ReturnType>(string fieldName)
        {
            if (fieldName == "currentActivity")
                return (ReturnType)(object)new AndroidJavaObject("com.unity3d.player.UnityPlayerActivity");
            throw new InvalidOperationException("No static field " + fieldName + " on " + className);
        }

        public ReturnType CallStatic<ReturnType>(string methodName, params object[] args)
        {
            if (methodName == "syvoNoGetOrientation")
                return (ReturnType)(object)new[] { headsetOrientation.x, headsetOrientation.y, headsetOrientation.z, headsetOrientation.w };
            throw new InvalidOperationException("No static method " + methodName + " on " + className);
        }

        public void CallStatic(string methodName, params object[] args)
        {
            if (methodName != "setNoiseFilter")
                throw new InvalidOperationException("No static method " + methodName + " on " + className);
            noiseFilter = (float)args[0];
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
