// Stand-in for the Android permissions plug-in and the Google Play OBB downloader plug-in. The
// stand-in device holds each permission and what the user answers when asked; settings point the
// expansion-file folder and the store's download server at folders on this machine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

public static class AndroidPermissionsManager
{
    public static readonly HashSet<string> granted = new HashSet<string>();
    // The permissions that the user agrees to when asked.
    public static readonly HashSet<string> grantedOnRequest = new HashSet<string>();

    public static bool IsPermissionGranted(string permissionName) { return granted.Contains(permissionName); }

    // Each permission is answered once.
    public static void RequestPermission(string[] permissionNames, AndroidPermissionCallback callback)
    {
        foreach (var name in permissionNames.Distinct())
        {
            if (granted.Contains(name) || grantedOnRequest.Contains(name))
            {
                granted.Add(name);
                callback.onGranted(name);
            }
            else
            {
                callback.onDenied(name);
            }
        }
    }

    internal static void Reset()
    {
        granted.Clear();
        grantedOnRequest.Clear();
    }
}

public class AndroidPermissionCallback
{
    internal readonly Action<string> onGranted, onDenied;

    public AndroidPermissionCallback(Action<string> onGranted, Action<string> onDenied)
    {
        this.onGranted = onGranted;
        this.onDenied = onDenied;
    }
}

public class GooglePlayDownloader
{
    public enum DownloadProgress
    {
        STATE_IDLE
    }

    // The device's expansion-file folder; null when external storage is not available.
    public static string expansionFolder;
    // The folder that stands in for the store's download server.
    public static string serverFolder;
    public static string packageName = "com.example.game";
    public static int versionCode = 1;

    static GooglePlayDownloader() { Reset(); }

    public static string GetExpansionFilePath() { return expansionFolder; }
    public static string GetMainOBBPath(string expansionFilePath) { return ObbPath(expansionFilePath, "main"); }
    public static string GetPatchOBBPath(string expansionFilePath) { return ObbPath(expansionFilePath, "patch"); }

    static string ObbName(string kind) { return kind + "." + versionCode + "." + packageName + ".obb"; }

    static string ObbPath(string folder, string kind)
    {
        if (folder == null)
            return null;
        var path = Path.Combine(folder, ObbName(kind));
        return File.Exists(path) ? path : null;
    }

    // The store's download screen pauses the app while it copies the file, then closes.
    public static void FetchOBB()
    {
        UnityEngine.Engine.Broadcast("OnApplicationPause", true);
        var source = Path.Combine(serverFolder, ObbName("main"));
        if (expansionFolder != null && File.Exists(source))
        {
            Directory.CreateDirectory(expansionFolder);
            File.Copy(source, Path.Combine(expansionFolder, ObbName("main")), true);
        }
        UnityEngine.Engine.Broadcast("OnApplicationPause", false);
    }

    internal static void Reset()
    {
        expansionFolder = Path.Combine(Path.GetTempPath(), "Android", "obb", packageName);
        serverFolder = Path.Combine(Path.GetTempPath(), "obb-server");
    }
}
