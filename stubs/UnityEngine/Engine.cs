// Stand-in for the engine's player loop and scene loading. The host registers a builder for each
// scene, loads one, and advances frames; Frame runs Start, FixedUpdate, Update, the coroutines and
// invokes, then LateUpdate, as the engine does. Objects built inside Build (a scene, a prefab
// copy) get their fields set before their Awake runs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        static readonly Dictionary<int, KeyValuePair<string, Action>> scenes = new Dictionary<int, KeyValuePair<string, Action>>();
        static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Invocation> invocations = new List<Invocation>();
        static List<MonoBehaviour> pendingAwake;
        static AsyncOperation pendingLoad;

        public static int frameCount { get; private set; }
        internal static bool building { get { return pendingAwake != null; } }
        internal static bool loading { get { return pendingLoad != null; } }

        public static void RegisterScene(int buildIndex, string name, Action build)
        {
            scenes[buildIndex] = new KeyValuePair<string, Action>(name, build);
        }

        // Loads a scene at once, as the player does with the first scene of the build.
        public static void LoadScene(int buildIndex)
        {
            foreach (var go in objects.ToArray())
                if (go.transform.parent == null && !go.persistent)
                    Destroy(go);
            Build(scenes[buildIndex].Value);
        }

        internal static AsyncOperation RequestLoad(int buildIndex)
        {
            pendingLoad = new AsyncOperation { sceneIndex = buildIndex };
            return pendingLoad;
        }

        internal static AsyncOperation RequestLoad(string name)
        {
            return RequestLoad(scenes.First(s => s.Value.Key == name).Key);
        }

        public static void Build(Action build)
        {
            if (building)
            {
                build();
                return;
            }
            pendingAwake = new List<MonoBehaviour>();
            try
            {
                build();
            }
            finally
            {
                var built = pendingAwake;
                pendingAwake = null;
                foreach (var script in built)
                    if (!script.destroyed && script.gameObject.activeInHierarchy)
                        Wake(script);
            }
        }

        public static void Frame(float deltaTime)
        {
            Time.deltaTime = Time.unscaledDeltaTime = deltaTime;
            Time.time += deltaTime;
            frameCount++;
            foreach (var script in Scripts())
            {
                if (!script.started && script.isActiveAndEnabled)
                {
                    script.started = true;
                    Send(script, "Start");
                }
            }
            // FixedUpdate runs exactly once per frame here, whatever deltaTime is; the engine runs
            // it zero or more times a frame, once for each fixed timestep that has elapsed.
            Run("FixedUpdate");
            Run("Update");
            foreach (var routine in coroutines.ToArray())
            {
                if (routine.owner.destroyed || !routine.owner.gameObject.activeInHierarchy)
                    routine.done = true;
                else if (!routine.done && routine.Ready())
                    Step(routine);
            }
            coroutines.RemoveAll(c => c.done);
            foreach (var invocation in invocations.ToArray())
                invocation.Tick();
            invocations.RemoveAll(i => i.done);
            Run("LateUpdate");
            Input.EndFrame();
            if (pendingLoad != null && pendingLoad.allowSceneActivation)
            {
                var load = pendingLoad;
                LoadScene(load.sceneIndex);
                pendingLoad = null;
                load.completed = true;
            }
        }

        // Sends an engine message such as OnApplicationPause to every active script.
        public static void Broadcast(string message, params object[] args)
        {
            foreach (var script in Scripts())
                if (script.isActiveAndEnabled)
                    Send(script, message, args);
        }

        // Clears every object, setting and stand-in state, as a fresh start of the player.
        public static void Reset()
        {
            foreach (var go in objects.ToArray())
                if (go.transform.parent == null)
                    Destroy(go);
            objects.Clear();
            scenes.Clear();
            coroutines.Clear();
            invocations.Clear();
            pendingLoad = null;
            frameCount = 0;
            Time.time = 0;
            Input.Reset();
            Application.Reset();
            SystemInfo.Reset();
            AndroidJavaObject.headsetOrientation = Quaternion.identity;
            PlayerPrefs.DeleteAll();
            Resources.Reset();
            Analytics.Analytics.events.Clear();
            DarkTonic.MasterAudio.MasterAudio.Reset();
            GoogleMobileAds.Api.MobileAds.Reset();
            Merge.MergeCom.Reset();
            AndroidPermissionsManager.Reset();
            GooglePlayDownloader.Reset();
        }

        static List<MonoBehaviour> Scripts()
        {
            return objects.ToArray().SelectMany(go => go.components.OfType<MonoBehaviour>()).ToList();
        }

        static void Run(string message)
        {
            foreach (var script in Scripts())
                if (script.started && script.isActiveAndEnabled)
                    Send(script, message);
        }

        internal static IEnumerable<T> Find<T>()
        {
            return objects.ToArray().Where(go => go.activeInHierarchy).SelectMany(go => go.components.OfType<T>());
        }

        internal static void Attach(GameObject go, Component component)
        {
            component.go = go;
            go.components.Add(component);
            var script = component as MonoBehaviour;
            if (script == null)
                return;
            if (building)
                pendingAwake.Add(script);
            else if (go.activeInHierarchy)
                Wake(script);
        }

        static void Wake(MonoBehaviour script)
        {
            if (script.awoken)
                return;
            script.awoken = true;
            Send(script, "Awake");
            if (script.isActiveAndEnabled)
                Send(script, "OnEnable");
        }

        // Runs a change that may activate or deactivate the object's tree, then OnEnable (and Awake
        // on a first activation) or OnDisable for each script whose state changed.
        internal static void ChangeActivity(GameObject go, Action change)
        {
            var scripts = go.GetAll<MonoBehaviour>();
            var wasActive = scripts.Select(s => s.gameObject.activeInHierarchy).ToArray();
            change();
            if (building)
                return;
            for (var i = 0; i < scripts.Count; i++)
            {
                var script = scripts[i];
                var active = script.gameObject.activeInHierarchy;
                if (active && !wasActive[i])
                {
                    if (!script.awoken)
                        Wake(script);
                    else if (script.enabled)
                        Send(script, "OnEnable");
                }
                else if (!active && wasActive[i] && script.awoken && script.enabled)
                {
                    Send(script, "OnDisable");
                }
            }
        }

        static List<T> GetAll<T>(this GameObject go)
        {
            var all = go.components.OfType<T>().ToList();
            foreach (var child in go.transform.children.ToArray())
                all.AddRange(child.gameObject.GetAll<T>());
            return all;
        }

        internal static void Destroy(Object o)
        {
            if (o == null)
                return;
            var go = o as GameObject;
            if (go == null)
            {
                var component = (Component)o;
                var script = component as MonoBehaviour;
                if (script != null && script.awoken)
                {
                    if (script.isActiveAndEnabled)
                        Send(script, "OnDisable");
                    Send(script, "OnDestroy");
                }
                component.gameObject.components.Remove(component);
                component.destroyed = true;
                return;
            }
            foreach (var child in go.transform.children.ToArray())
                Destroy(child.gameObject);
            foreach (var component in go.components.ToArray())
                if (!(component is Transform))
                    Destroy(component);
            if (go.transform.parent != null)
                go.transform.parent.children.Remove(go.transform);
            objects.Remove(go);
            go.transform.destroyed = true;
            go.destroyed = true;
        }

        // Copies an object tree as Instantiate does: references inside the tree point at the copies,
        // and listeners added at run time are not copied.
        internal static GameObject Clone(GameObject source)
        {
            var map = new Dictionary<Object, Object>();
            var copy = CloneTree(source, null, map);
            foreach (var component in map.Values.OfType<Component>())
            {
                for (var type = component.GetType(); type != typeof(Component) && type != typeof(Transform); type = type.BaseType)
                {
                    foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        var value = field.GetValue(component);
                        Object mapped;
                        if (value is Object && map.TryGetValue((Object)value, out mapped))
                            field.SetValue(component, mapped);
                        else if (value is UnityEventBase)
                            field.SetValue(component, Activator.CreateInstance(value.GetType()));
                    }
                }
            }
            return copy;
        }

        static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(parent == null ? source.name + "(Clone)" : source.name,
                source.transform is RectTransform ? new[] { typeof(RectTransform) } : new Type[0]);
            copy.tag = source.tag;
            copy.activeSelfFlag = source.activeSelfFlag;
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            if (parent != null)
            {
                copy.transform.parentTransform = parent;
                parent.children.Add(copy.transform);
            }
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (var component in source.components.Where(c => !(c is Transform)))
            {
                // MemberwiseClone copies every field, private and non-serialized ones included,
                // and leaves lists and arrays shared between the source and the copy; the engine's
                // Instantiate copies only serialized fields and gives the copy its own lists and
                // arrays.
                var clone = (Component)component.Copy();
                var script = clone as MonoBehaviour;
                if (script != null)
                    script.awoken = script.started = false;
                Attach(copy, clone);
                map[component] = clone;
            }
            foreach (var child in source.transform.children)
                CloneTree(child.gameObject, copy.transform, map);
            return copy;
        }

        internal static MethodInfo FindMethod(Type type, string name, int argCount)
        {
            var key = type.FullName + "." + name + "/" + argCount;
            MethodInfo found;
            if (methods.TryGetValue(key, out found))
                return found;
            for (var t = type; found == null && t != typeof(MonoBehaviour); t = t.BaseType)
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == argCount);
            return methods[key] = found;
        }

        // An exception in a script is logged and the frame goes on, as in the engine.
        internal static void Send(MonoBehaviour script, string message, params object[] args)
        {
            var method = FindMethod(script.GetType(), message, args.Length);
            if (method == null)
                return;
            try
            {
                // A Start or other message that returns IEnumerator only creates its iterator
                // here, so none of its body runs; the engine runs such a Start as a coroutine.
                method.Invoke(script, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            // The coroutine starts even when the owner's object is inactive, and its first step
            // runs at once; the engine refuses to start a coroutine on an inactive object and logs
            // an error.
            var coroutine = new Coroutine { owner = owner, routine = routine };
            Step(coroutine);
            if (!coroutine.done)
                coroutines.Add(coroutine);
            return coroutine;
        }

        static void Step(Coroutine coroutine)
        {
            try
            {
                coroutine.done = !coroutine.routine.MoveNext();
            }
            catch (Exception e)
            {
                coroutine.done = true;
                Debug.LogException(e);
            }
            if (coroutine.done)
                return;
            coroutine.waitFor = coroutine.routine.Current;
            coroutine.yieldFrame = frameCount;
            var wait = coroutine.waitFor as WaitForSeconds;
            if (wait != null)
                coroutine.resumeTime = Time.time + wait.seconds;
        }

        internal static void Invoke(MonoBehaviour owner, string method, float time, float repeatRate)
        {
            invocations.Add(new Invocation { owner = owner, method = method, next = Time.time + time, rate = repeatRate });
        }

        sealed class Invocation
        {
            public MonoBehaviour owner;
            public string method;
            public float next, rate;
            public bool done;

            public void Tick()
            {
                done = owner.destroyed;
                while (!done && owner.isActiveAndEnabled && Time.time >= next)
                {
                    Send(owner, method);
                    next += rate;
                    done = rate <= 0;
                }
            }
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal object waitFor;
        internal int yieldFrame;
        internal float resumeTime;
        internal bool done;

        internal bool Ready()
        {
            if (waitFor is WaitForSeconds)
                return Time.time >= resumeTime;
            if (waitFor is Coroutine)
                return ((Coroutine)waitFor).done;
            if (waitFor is AsyncOperation)
                return ((AsyncOperation)waitFor).isDone;
            // Any other yielded value, a nested IEnumerator included, resumes on the next frame;
            // the engine runs a yielded IEnumerator as a nested coroutine and waits for it to
            // finish.
            return Engine.frameCount > yieldFrame;
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal int sceneIndex = -1;
        internal int readyFrame = -1;
        internal bool completed;

        public bool allowSceneActivation { get; set; } = true;
        public bool isDone { get { return completed || (readyFrame >= 0 && Engine.frameCount > readyFrame); } }
    }
}
