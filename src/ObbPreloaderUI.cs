/*
 * Holds back the main scene on Android builds whose content is split into an expansion (OBB) file,
 * until that file is found and read. In the editor, on other platforms, or when the build data
 * says there is no split, Awake loads the main scene at once. Otherwise it checks storage
 * permissions and looks up the expansion path, then either reads an existing main OBB or waits for
 * the player to press download. A download starts the store fetch and polls for the main OBB every
 * half second; if the app resumes from pause with no file, the download counts as failed. The
 * loaderState field decides what RefreshUi shows.
 */
using System.Collections;
using DALVERO.Core;
using DALVERO.Core.UI;
using DALVERO.SharedCore.Attributes;
using DALVERO.SharedCore;
using UnityEngine;
using UnityEngine.UI;

public class ObbPreloaderUI : MonoBehaviour {
    /// <summary>
    /// RefreshUi maps these states to panels. NeedDownload shows the download panel. The three
    /// Error states share the error panel and differ only in its text. Downloading, ReadingFromDisk
    /// and LoadingMainScene show the progress animation.
    /// </summary>
    public enum LoaderState {
        NeedDownload,
        Downloading,
        ReadingFromDisk,
        LoadingMainScene,
        
        ErrorDownloading,
        ErrorContentNotAvailable,
        ErrorReadingFromDisk,
    }
    
    /// <summary>
    /// CheckPermissions passes only when both permissions are granted, and AskForPermissions
    /// requests both in one call.
    /// </summary>
    const string WRITE_STORAGE_PERMISSION = "android.permission.WRITE_EXTERNAL_STORAGE";
    const string READ_STORAGE_PERMISSION = "android.permission.READ_EXTERNAL_STORAGE";

	/// <summary>
	/// The async path loads build index 1 and the sync path loads a scene by name, so the two
	/// address their target differently.
	/// </summary>
	public bool loadMainSceneAsync;
    
    public GameObject panel_needDownload;
    public UIText text_downloading;
    public GameObject panel_error;
    public GameObject panel_progressAnimation;
    public UIText text_error;

    public Button button_download;
    public Button button_quit;

    
    [RequireType(typeof(LocalizedStringEntry))]
    public ManagedEntryRef loc_downloadError = new ManagedEntryRef();
    
    [RequireType(typeof(LocalizedStringEntry))]
    public ManagedEntryRef loc_errorReadingContentFromDisk = new ManagedEntryRef();
    
    [RequireType(typeof(LocalizedStringEntry))]
    public ManagedEntryRef loc_contentPathNotAvaliable = new ManagedEntryRef();

    /// <summary>
    /// Starts as NeedDownload, the enum's first value, even before Awake sets it.
    /// </summary>
    LoaderState loaderState;
    GooglePlayDownloader.DownloadProgress downloadState = GooglePlayDownloader.DownloadProgress.STATE_IDLE;
    /// <summary>
    /// Set by OnApplicationPause and read by WaitForDownload to give up on a download.
    /// </summary>
    bool downloadScreenClosed;
	
    private void Awake() {
        
        // Runs before any early return, so every path, including the editor, initialises
        // LevelLogic.
        LevelLogic.InitializeSystem();
        
        if(UnityEngine.Application.isEditor) {
            //this step can be skip in editor, it only applys to input data
            LoadMainScene();
            return;
        }
        
        if(Application.platform != RuntimePlatform.Android) {
            Debug.LogError("ObbPreloaderUI(): Google play OBB retrieval tried on non android platform: " + Application.platform.ToString() + "\nLoading main scene now.");
            LoadMainScene();
            return;
        }
        
        if(!GeneratedBuildData.instance.androidData.isSplitToObb) {
            LoadMainScene();
            return;
        }
        
        
        loaderState = LoaderState.NeedDownload;
        // Earlier back-button handlers are dropped, and while this screen is up the back button
        // quits the app.
        AndroidBackButton.instance.ClearAll();
        AndroidBackButton.instance.OnButtonDown += UnityEngine.Application.Quit;

        //make sure we got write permission as it is required
        if (!CheckPermissions()) {
            AskForPermissions();
        } else {
            OnPermissionsGranted();
        }
    }
    
    void LoadMainScene() {
        if(loadMainSceneAsync) {
            StartCoroutine(LoadMainSceneAsync());
        } else {
            LoadMainSceneSync();
        }
    }
    
    IEnumerator LoadMainSceneAsync() {
        loaderState = LoaderState.LoadingMainScene;
        RefreshUi();
        // allowSceneActivation is true, so the scene activates as soon as it has loaded; the loop
        // only yields a frame at a time until then.
        AsyncOperation operation = UnityEngine.Application.LoadLevelAsync(1);
        operation.allowSceneActivation = true;
        while(!operation.isDone) {
            yield return 0;
        }
    }
    
    void LoadMainSceneSync() {
        loaderState = LoaderState.LoadingMainScene;
        // RefreshUi runs before the blocking load so that the progress animation is what stays on
        // screen.
        RefreshUi();
        UnityEngine.Application.LoadLevel("MainWithChapters_AdMob");
    }

    void RefreshUi() {
        panel_needDownload          .SetActive(loaderState == LoaderState.NeedDownload                           );
        text_downloading         .gameObject.SetActive(loaderState == LoaderState.Downloading                    );
        panel_error                 .SetActive(loaderState == LoaderState.ErrorDownloading ||
                                               loaderState == LoaderState.ErrorContentNotAvailable ||
                                               loaderState == LoaderState.ErrorReadingFromDisk
        );
        panel_progressAnimation     .SetActive(loaderState == LoaderState.Downloading     ||
                                               loaderState == LoaderState.ReadingFromDisk ||
                                               loaderState == LoaderState.LoadingMainScene);

        // Error text is set only in error states; in other states text_error keeps whatever it
        // last held.
        if(loaderState == LoaderState.ErrorDownloading) {
            text_error.SetLocalizedText(loc_downloadError);
        }

        if(loaderState == LoaderState.ErrorContentNotAvailable) {
            text_error.SetLocalizedText(loc_contentPathNotAvaliable);
        }

        if(loaderState == LoaderState.ErrorReadingFromDisk) {
            text_error.SetLocalizedText(loc_errorReadingContentFromDisk);
        }
    }

    // Update is called once per frame
    void Update() {
        bool refreshUI = false;
        
        if(refreshUI) {
            RefreshUi();
        }
    }
    
    void StartDownload(string expansionFilePath) {
        // The state must be Downloading before FetchOBB, because OnApplicationPause only flags the
        // store screen as closed when it resumes in this state.
        loaderState = LoaderState.Downloading;
        RefreshUi();
        GooglePlayDownloader.FetchOBB();

        StartCoroutine(WaitForDownload(expansionFilePath));
    }

    IEnumerator WaitForDownload(string expansionFilePath) {
        string mainObbPath = null;
        // This polls every half second until the main OBB path exists. Only then does reading from
        // disk start. Back from the store's download screen without it, the download failed.
        while (mainObbPath == null) {
            yield return new WaitForSeconds(.5f);
            mainObbPath = GooglePlayDownloader.GetMainOBBPath(expansionFilePath);
            // The path is checked before the closed flag, so a file that is present when the app
            // resumes still counts as success.
            if (mainObbPath == null && downloadScreenClosed) {
                loaderState = LoaderState.ErrorDownloading;
                RefreshUi();
                yield break;
            }
        }

        StartCoroutine(ReadObbFromDisk(mainObbPath));
    }
    
    // The store's download screen pauses the app; resuming while Downloading means it closed.
    void OnApplicationPause(bool paused) {
        // Recomputed on every pause and resume: pausing clears it, and resuming in any state other
        // than Downloading leaves it false.
        downloadScreenClosed = !paused && loaderState == LoaderState.Downloading;
    }
    
    IEnumerator ReadObbFromDisk(string mainPath) {
        loaderState = LoaderState.ReadingFromDisk;
    	RefreshUi();
        
    	string uri = "file://" + mainPath;

        // The OBB is read through WWW's asset-bundle cache with version 0. Any non-null error
        // means ErrorReadingFromDisk; otherwise the main scene loads.
        WWW www = WWW.LoadFromCacheOrDownload(uri, 0);
        yield return www;

        if (www.error != null) {
            loaderState = LoaderState.ErrorReadingFromDisk;
            RefreshUi();
        } else {
            LoadMainScene();
        }
    }
    
    private bool CheckPermissions() {
        // Off Android, the permissions are treated as granted.
        if(UnityEngine.Application.platform != RuntimePlatform.Android) {
            return true;
        }
        return AndroidPermissionsManager.IsPermissionGranted(WRITE_STORAGE_PERMISSION) &&
               AndroidPermissionsManager.IsPermissionGranted(READ_STORAGE_PERMISSION);
    }

    public void AskForPermissions() {
        // Checks for the given permissions and request if any not already granted
        AndroidPermissionsManager.RequestPermission(new[] { WRITE_STORAGE_PERMISSION , READ_STORAGE_PERMISSION}, new AndroidPermissionCallback(
            grantedPermission => {
                OnPermissionsGranted();
            },
            deniedPermission => {
                loaderState = LoaderState.ErrorReadingFromDisk;
                RefreshUi();
            }
        ));
    }

    public void OnPermissionsGranted() {
        // If the permissions are still missing, only the RefreshUi at the end runs, which shows
        // the panel for the current state.
        if(CheckPermissions()) {
            string expansionFilePath = GooglePlayDownloader.GetExpansionFilePath();
            // A null path means external storage is unavailable, as the log states; the flow ends
            // here in ErrorContentNotAvailable.
            if(expansionFilePath == null) {
                Debug.LogError("ObbPreloaderUI(): Cannot find OBB file, external storage is not available.");
                loaderState = LoaderState.ErrorContentNotAvailable;
                RefreshUi();
                return;
            }

            string mainPath = GooglePlayDownloader.GetMainOBBPath(expansionFilePath);
            string patchPath = GooglePlayDownloader.GetPatchOBBPath(expansionFilePath);

            // StartCoroutine runs ReadObbFromDisk up to its first yield straight away, so the
            // state is already ReadingFromDisk when the RefreshUi below runs.
            if(mainPath != null) {
                StartCoroutine(ReadObbFromDisk(mainPath));
            }

            // Listeners are added on each call, and AddListener keeps the earlier ones, so a
            // second call adds a second handler to each button.
            button_download.onClick.AddListener(delegate {
                StartDownload(expansionFilePath);
            });
            button_quit.onClick.AddListener(UnityEngine.Application.Quit);
        }
        RefreshUi();
    }
}
