/*
 * Builds the objects of the two scenes in code. Register hands Engine one builder per scene index,
 * and Program calls it before Engine.LoadScene(0). Each builder records its scene name in loaded,
 * empties screens, then creates GameObjects with their components and fills their fields, directly
 * or through Set for private ones. The static fields keep the HUD and boot objects reachable after
 * a build, and PrintScreen walks screens to report what the player sees.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using DALVERO.Core;
using DALVERO.Core.UI;
using DALVERO.SharedCore;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The host's part: builds what the boot scene and the main scene would hold, with the game's
/// classes, setting their fields as the scene files would.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// Recorded in loaded by BuildMain and registered as the name of scene index 1.
    /// </summary>
    public const string MainSceneName = "MainWithChapters_AdMob";

    // The loaded scene, and its screens as the player sees them.
    public static string loaded;
    /// <summary>
    /// Cleared at the start of each build, so it holds only the current scene's screen roots;
    /// PrintScreen joins them in the order they were added and skips entries that compare equal to
    /// null, as destroyed Unity objects do.
    /// </summary>
    public static readonly List<GameObject> screens = new List<GameObject>();

    /// <summary>
    /// Filled in by BuildHud, which assigns each one inside the Set call that also stores it on the
    /// UIChair.
    /// </summary>
    public static ChairDialog dialog1b, dialog2b, dialogTypewriter, pauseMenu;
    public static TypewriterScreen winScreen;
    public static TextPanel subtitlePanel;
    public static GameObject continueScreen;
    public static Room hall, kitchen;
    /// <summary>
    /// Assigned by BuildBoot.
    /// </summary>
    public static ObbPreloaderUI preloader;

    /// <summary>
    /// Index 0 is the boot scene that Program loads first; index 1 is the main scene.
    /// </summary>
    public static void Register()
    {
        Engine.RegisterScene(0, "Boot", BuildBoot);
        Engine.RegisterScene(1, MainSceneName, BuildMain);
    }

    public static ManagedEntryRef Entry(string text)
    {
        // Wraps the plain text in a LocalizedStringEntry, whose GetLocalizedString returns it
        // unchanged, so Entry("Continue") displays exactly "Continue".
        return new ManagedEntryRef(new LocalizedStringEntry(text));
    }

    // Sets a field as the scene file does, private [SerializeField] ones included.
    public static void Set(object target, string field, object value)
    {
        // Finds the field by its exact name on the object's runtime type. A name that matches no
        // field makes GetField return null, and SetValue then throws. Private fields declared only
        // in a base class are not found by this lookup.
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
    }

    public static GameObject Make(string name, Transform parent, params Type[] components)
    {
        // The listed component types are added as the object is created. SetParent with false
        // keeps the local transform values, and a null parent leaves the object at the root.
        var go = new GameObject(name, components);
        go.transform.SetParent(parent, false);
        return go;
    }

    static UIText Label(string name, Transform parent, string text = "")
    {
        // The default text is empty, and PrintScreen leaves out empty texts, so the label prints
        // nothing until something sets it.
        var label = Make(name, parent, typeof(RectTransform)).AddComponent<UIText>();
        label.text = text;
        return label;
    }

    static GameObject AddScreen(string name, Transform parent)
    {
        // Only objects made through AddScreen, or added to screens directly, appear in the screen
        // printout.
        var go = Make(name, parent, typeof(RectTransform));
        screens.Add(go);
        return go;
    }

    public static void BuildBoot()
    {
        loaded = "Boot";
        screens.Clear();
        var canvas = Make("Canvas", null, typeof(RectTransform), typeof(Canvas)).transform;
        var download = AddScreen("Download panel", canvas);
        Label("Text", download.transform, "The game's content needs to be downloaded.");
        var downloadButton = Make("Download", download.transform, typeof(RectTransform), typeof(Button)).GetComponent<Button>();
        var quitButton = Make("Quit", download.transform, typeof(RectTransform), typeof(Button)).GetComponent<Button>();
        // Label does not register a screen, so the downloading text is added to screens by hand.
        // It then prints as its own entry: its name followed by its text.
        var downloading = Label("Downloading", canvas, "Downloading...");
        screens.Add(downloading.gameObject);
        var error = AddScreen("Error panel", canvas);
        var progress = AddScreen("Progress animation", canvas);

        // The preloader sits at the root rather than under the canvas, so it is not a screen
        // itself. It only drives the panels wired into its fields.
        preloader = Make("Preloader", null).AddComponent<ObbPreloaderUI>();
        preloader.panel_needDownload = download;
        preloader.text_downloading = downloading;
        preloader.panel_error = error;
        preloader.panel_progressAnimation = progress;
        // The error text starts empty; the three loc entries below supply the messages it can
        // show.
        preloader.text_error = Label("Error", error.transform);
        preloader.button_download = downloadButton;
        preloader.button_quit = quitButton;
        preloader.loc_downloadError = Entry("The download failed.");
        preloader.loc_errorReadingContentFromDisk = Entry("The game's content could not be read.");
        preloader.loc_contentPathNotAvaliable = Entry("The game's content is not available.");
    }

    static ChairDialog Dialog(string name, Transform parent, int buttons, int mapMarkers = 0)
    {
        // The dialog root is a screen. Each button gets a label child, and the first label reads
        // "OK" while any later one reads "Retry". For example, Dialog("Dialog 2B", canvas, 2)
        // makes "Button 0" labeled OK and "Button 1" labeled Retry, with no map markers.
        var dialog = AddScreen(name, parent).AddComponent<ChairDialog>();
        dialog.title = Label("Title", dialog.transform);
        dialog.body = Label("Body", dialog.transform);
        dialog.buttons = new Button[buttons];
        dialog.buttonLabels = new UIText[buttons];
        for (var i = 0; i < buttons; i++)
        {
            dialog.buttons[i] = Make("Button " + i, dialog.transform, typeof(RectTransform), typeof(Button)).GetComponent<Button>();
            dialog.buttonLabels[i] = Label("Label", dialog.buttons[i].transform, i == 0 ? "OK" : "Retry");
        }
        // With the default of zero markers, UpdateMapMarkers has nothing to toggle for this
        // dialog.
        dialog.mapMarkers = new GameObject[mapMarkers];
        for (var i = 0; i < mapMarkers; i++)
            dialog.mapMarkers[i] = Make("Marker " + i, dialog.transform, typeof(RectTransform));
        return dialog;
    }

    static void BuildMain()
    {
        loaded = MainSceneName;
        screens.Clear();
        var level = Make("LevelLogic", null).AddComponent<LevelLogic>();
        level.offersDialog = Make("Offers", null);
        level.vrOptions = Make("VR options", null);
        // The options start hidden; LevelLogic.ShowVROptions turns them on.
        level.vrOptions.SetActive(false);

        var houseAudio = Make("HouseAudio", null).AddComponent<HouseAudio>();

        var cameras = Make("Camera rig", null).AddComponent<CameraController>();
        var mainCamera = Make("Main Camera", cameras.transform, typeof(Camera));
        // The MainCamera tag is what Camera.main looks up.
        mainCamera.tag = "MainCamera";
        cameras.normalCamera = mainCamera.transform;
        cameras.vrCamera = Make("VR Camera", cameras.transform, typeof(Camera)).transform;

        // The HUD cameras are parented under the camera rig, so the rig must exist before BuildHud
        // runs.
        BuildHud(cameras.transform);

        var player = Make("Player", null).AddComponent<Player>();
        var nodes = Make("PlayerNodeController", null).AddComponent<PlayerNodeController>();
        var house = Make("House", null).AddComponent<House>();
        hall = Make("Hall", house.transform).AddComponent<Room>();
        kitchen = Make("Kitchen", house.transform).AddComponent<Room>();
        foreach (var room in new[] { hall, kitchen })
        {
            // Each room gets its own safe node, wired back to that room and to the one player; the
            // player starts at the hall's node.
            room.safeNode = Make(room.name + " node", room.transform).AddComponent<PlayerNode>();
            room.safeNode.room = room;
            room.safeNode.player = player;
        }
        nodes.currentNode = hall.safeNode;

        Make("CollectionManager", null).AddComponent<CollectionManager>();
        Make("MagicBook", null).AddComponent<MagicBook>();
        var typewriter = Make("Typewriter", null).AddComponent<Typewriter>();
        typewriter.title = Entry("The typewriter");
        typewriter.recoverText = Entry("Breathe. The monster is gone for now.");
        typewriter.buttonLabel = Entry("Go on");
        Make("HintManager", null).AddComponent<HintManager>();
        Make("ActionNodeController", null).AddComponent<ActionNodeController>();

        var ui = Make("UI", null);
        var uiCanvas = Make("Canvas", ui.transform, typeof(RectTransform), typeof(Canvas));
        Make("Options Button", uiCanvas.transform, typeof(RectTransform), typeof(Button));
        Make("Video", uiCanvas.transform, typeof(RectTransform), typeof(RawImage));
        Resources.Add("UI", ui);

        var progression = Make("Progression", null).AddComponent<Progression>();
        // The same ui object is registered under "UI" and used as the pooled asset, so
        // PoolObject.Spawn instantiates copies of it.
        progression.uiPrefab = new AssetManagerRef { asset = ui };
        progression.dialogButtonLabelRef = Entry("Continue");
        // The bound is inclusive, so there are totalNights + 1 nights, numbered from 0. If
        // totalNights were 5, nights 0 to 5 would be built.
        for (var n = 0; n <= progression.totalNights; n++)
        {
            var night = Make("Night " + n, progression.transform).AddComponent<Night>();
            night.night = n;
            night.startingRoom = hall;
            // Night 0 needs 2 pages and night 3 needs 5.
            night.pagesToWin = n + 2;
            night.chapterTextRef = Entry("Chapter " + n);
            // Night 0 gets the default reference: IsValid is false, As returns null, and a UIText
            // given it shows nothing.
            night.introTextRef = n == 0 ? default(ManagedEntryRef) : Entry("The intro of chapter " + n + ".");
            night.restartLoc = Entry("Again. Find the pages.");
            night.bookCompleteLoc = Entry("The book is complete.");
            night.victoryTitle = Entry("Chapter " + n + " complete");
            night.victoryTexts = new List<ManagedEntryRef> { Entry("You survived the night."), Entry("The book grows stronger.") };
            night.introVO = "intro_" + n;
            night.restartVO = "restart";
            night.bookCompleteVO = "book_complete";
            // Only the intro voice groups are listed, so KillVO stops those and leaves "restart"
            // and "book_complete" playing.
            houseAudio.voGroups.Add(night.introVO);
            var action = Make("Whisper", night.transform).AddComponent<NightAction>();
            action.time = 1;
            action.text = Entry("Something moves upstairs.");
        }
    }

    static void BuildHud(Transform cameraRig)
    {
        var chair = Make("UIChair", null).AddComponent<UIChair>();
        var canvas = Make("Canvas", chair.transform, typeof(RectTransform), typeof(Canvas)).transform;
        // Set matches field names exactly, so the spellings "defautHUDCam" and "ContinueScreen"
        // must stay as the UIChair fields spell them.
        Set(chair, "defautHUDCam", Make("HUD Camera", cameraRig, typeof(Camera)).GetComponent<Camera>());
        Set(chair, "vrHUDCam", Make("VR HUD Camera", cameraRig, typeof(Camera)).GetComponent<Camera>());
        Set(chair, "dialog1b", dialog1b = Dialog("Dialog 1B", canvas, 1, 6));
        Set(chair, "dialog2b", dialog2b = Dialog("Dialog 2B", canvas, 2));
        Set(chair, "dialogTypewriter", dialogTypewriter = Dialog("Typewriter dialog", canvas, 1));
        // Like "Dialog 1B", the pause menu has six map markers, but it has two buttons.
        Set(chair, "pauseMenu", pauseMenu = Dialog("Pause menu", canvas, 2, 6));

        // The win screen carries a Fader and three typed lines. While any of these lines is
        // InProgress, PrintScreen prints no screen change.
        winScreen = AddScreen("Win screen", canvas).AddComponent<TypewriterScreen>();
        winScreen.gameObject.AddComponent<Fader>();
        Set(winScreen, "title", Label("Title", winScreen.transform));
        var slots = new TypewriterShader[3];
        for (var i = 0; i < slots.Length; i++)
        {
            slots[i] = Label("Line " + i, winScreen.transform).gameObject.AddComponent<TypewriterShader>();
        }
        Set(winScreen, "typewriterTexts", slots);
        Set(chair, "winScreen", winScreen);

        continueScreen = AddScreen("Continue screen", canvas);
        Label("Text", continueScreen.transform, "Watch a video to keep your pages?");
        // Each button closes the screen, then does its part.
        var watch = Make("Watch", continueScreen.transform, typeof(RectTransform), typeof(Button), typeof(WatchRewardedAd));
        watch.GetComponent<Button>().onClick.AddListener(() => continueScreen.SetActive(false));
        // A UnityEvent calls its listeners in the order they were added, so the screen is already
        // hidden when ButtonClicked runs.
        watch.GetComponent<Button>().onClick.AddListener(watch.GetComponent<WatchRewardedAd>().ButtonClicked);
        var retry = Make("Retry", continueScreen.transform, typeof(RectTransform), typeof(Button), typeof(ResetLevel));
        retry.GetComponent<Button>().onClick.AddListener(() => continueScreen.SetActive(false));
        retry.GetComponent<Button>().onClick.AddListener(retry.GetComponent<ResetLevel>().ButtonClicked);
        Set(chair, "ContinueScreen", continueScreen);

        // The subtitle text also types out, so subtitles hold back the screen printout until they
        // finish, as the win screen lines do.
        subtitlePanel = AddScreen("Subtitle", canvas).AddComponent<TextPanel>();
        Label("Text", subtitlePanel.transform).gameObject.AddComponent<TypewriterShader>();
        Set(chair, "subtitlePanel", subtitlePanel);
    }
}
