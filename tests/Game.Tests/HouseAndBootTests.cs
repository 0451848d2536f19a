/*
 * Tests the house structure (art rooms, floors, rooms, kill triggers, the audio looper), the
 * lightning menu, the boot preloader and the inspector buttons of the resource list. Scene objects
 * are created inside Engine.Build callbacks, and the assertions check component results and
 * messages gathered in `errors`. Boot registers a boot scene that builds the preloader and a main
 * scene that creates an object named "Main", whose presence shows the main scene has loaded. Split
 * prepares temporary device and store folders holding an OBB file. The preloader tests combine
 * these with platform flags and permission sets.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using DALVERO.Core;
using DALVERO.Lightning;
using DALVERO.SharedCore.Attributes;
using DarkTonic.MasterAudio;
using GoogleMobileAds.Api;
using UnityEngine;
using Xunit;

public class HouseAndBootTests : GameTest
{
    /// <summary>
    /// The two Android storage permissions. Tests add them either to `granted` (held before start)
    /// or to `grantedOnRequest` (granted when asked).
    /// </summary>
    static readonly string[] Storage = { "android.permission.WRITE_EXTERNAL_STORAGE", "android.permission.READ_EXTERNAL_STORAGE" };

    [Fact]
    public void ArtRoomsRegisterByNameAndLightTheirChildren()
    {
        // Declared outside the Build lambda so it can assign them and the asserts can read them
        // afterwards.
        ArtHouse house = null;
        ArtRoom attic = null, dupe = null, cellar = null;
        Engine.Build(() =>
        {
            house = Make<ArtHouse>("House");
            attic = Make<ArtRoom>("Attic", house.transform);
            attic.litChild = Scenes.Make("Lit", attic.transform);
            attic.darkChild = Scenes.Make("Dark", attic.transform);
            // A second room with the same name: the test expects a registration error, and
            // GetRoom("Attic") still returns the first room.
            dupe = Make<ArtRoom>("Attic", house.transform);
            cellar = Make<ArtRoom>("Cellar", house.transform);
            // One object serves as both lit and dark child, so Light(false, false) is expected to
            // leave it active.
            cellar.litChild = cellar.darkChild = Scenes.Make("Both", cellar.transform);
        });
        Assert.Same(attic, house.GetRoom("Attic"));
        Assert.Null(house.GetRoom("Garage"));
        Assert.Contains("Error: Can't add art room with dupe name Attic", errors);

        attic.Light(false, true);
        Assert.Equal(new[] { false, true }, new[] { attic.litChild.activeSelf, attic.darkChild.activeSelf });
        attic.Light(true, false);
        Assert.Equal(new[] { true, false }, new[] { attic.litChild.activeSelf, attic.darkChild.activeSelf });
        cellar.Light(false, false);
        Assert.True(cellar.litChild.activeSelf);
        // This room has neither child assigned, so lighting it must log an error instead of
        // throwing.
        dupe.Light(true, false);
        Assert.Contains(errors, e => e.Contains("Attic has unassigned light or dark"));

        // With no projector set, GetMonsterShadowLight(true) is expected to return the position of
        // a Light under the lit child.
        Make<Light>("Lamp", attic.litChild.transform).transform.position = new Vector3(1, 2, 3);
        Assert.Equal(new Vector3(1, 2, 3), attic.GetMonsterShadowLight(true));
        // Once the lit projector is assigned, its position takes precedence over the lamp's.
        attic.monsterShadowProjectorLit = Scenes.Make("Projector", null).transform;
        attic.monsterShadowProjectorLit.position = new Vector3(4, 5, 6);
        Assert.Equal(new Vector3(4, 5, 6), attic.GetMonsterShadowLight(true));
        // The dark child has no lights, so the dark query returns Vector3.zero and logs an error.
        Assert.Equal(Vector3.zero, attic.GetMonsterShadowLight(false));
        Assert.Contains(errors, e => e.Contains("no lights when lit False"));
    }

    [Fact]
    public void FloorsUseTheFirstMatchingPortal()
    {
        var floors = new[] { "A", "B", "C" }.Select(n => Make<Floor>(n)).ToArray();
        var nodes = Enumerable.Range(0, 6).Select(i => Make<MonsterNode>("Node " + i)).ToArray();
        Floor floor = null;
        Engine.Build(() =>
        {
            floor = Make<Floor>("Floor");
            Make<Room>("Room", floor.transform);
            // This inactive room is not counted, so NumberOfRooms is 1.
            Make<Room>("Closed", floor.transform).gameObject.SetActive(false);
            // Entries 0 and 2 both lead to floors[0]. The asserts expect the first entry to win
            // (nodes[0] and nodes[1]), and floors[2], which has no entry, gives null.
            floor.portals = new List<FloorPortal>
            {
                new FloorPortal { to = floors[0], from = nodes[0], teleportTo = nodes[1] },
                new FloorPortal { to = floors[1], from = nodes[2], teleportTo = nodes[3] },
                new FloorPortal { to = floors[0], from = nodes[4], teleportTo = nodes[5] }
            };
        });
        Assert.Equal(1, floor.NumberOfRooms());
        Assert.Equal(new[] { true, false }, new[] { floor.IsFloorAdjacent(floors[1]), floor.IsFloorAdjacent(floors[2]) });
        Assert.Equal(new[] { nodes[0], null }, new[] { floor.GetPortalNode(floors[0]), floor.GetPortalNode(floors[2]) });
        Assert.Equal(new[] { nodes[1], null }, new[] { floor.GetExitToFoor(floors[0]), floor.GetExitToFoor(floors[2]) });
        // GetTeleportNode maps a portal's from node to its teleportTo. nodes[1] is only a
        // teleportTo, so it gives null.
        Assert.Equal(new[] { nodes[3], null }, new[] { floor.GetTeleportNode(nodes[2]), floor.GetTeleportNode(nodes[1]) });
        // The from node of the third entry still counts as a portal node; a teleport target does
        // not.
        Assert.Equal(new[] { true, false }, new[] { floor.IsPortalNode(nodes[4]), floor.IsPortalNode(nodes[5]) });
    }

    [Fact]
    public void TheHouseResetsTheRoomsActiveAtAwakeAndKillTriggersKillTheirMonster()
    {
        House house = null;
        Room open = null, closed = null;
        Engine.Build(() =>
        {
            house = Make<House>();
            open = Make<Room>("Open", house.transform);
            closed = Make<Room>("Closed", house.transform);
            // The room is inactive at build time and is reactivated before StartOver. The expected
            // lit values (open true, closed false) follow the state at Awake, not the current one.
            closed.gameObject.SetActive(false);
        });
        closed.gameObject.SetActive(true);
        house.StartOver();
        Assert.Equal(new[] { true, false }, new[] { open.lit, closed.lit });

        var monster = Make<Monster>("Monster");
        // Triggering a kill trigger on a child object is expected to deactivate its parent
        // monster.
        Make<KillTrigger>("Claws", monster.transform).SendMessage("Trigger");
        Assert.False(monster.gameObject.activeSelf);
    }

    [Fact]
    public void ALooperPlaysItsLoopAFrameAfterEachEnableAndStopsOnDisable()
    {
        var houseAudio = Make<HouseAudio>();
        var fan = new GameObject("Fan");
        // The looper is added while the object is inactive, so its first enable happens at
        // SetActive(true) below.
        fan.SetActive(false);
        fan.AddComponent<HouseAudioLooper>().loopingSoundGroup = "fan";
        fan.SetActive(true);
        // Nothing plays in the enabling frame; after one Frame the "fan" group plays at the fan's
        // transform.
        Assert.Empty(MasterAudio.playing);
        Frame();
        Assert.Contains(MasterAudio.playing, s => s.group == "fan" && s.transform == fan.transform);
        fan.SetActive(false);
        Assert.Empty(MasterAudio.playing);
        fan.SetActive(true);
        // Disabling the looper after HouseAudio is destroyed must not throw; Dispose checks that
        // no exception was logged.
        UnityEngine.Object.Destroy(houseAudio.gameObject);
        fan.SetActive(false);
    }

    [Fact]
    public void TheLightningMenuMovesItsRigThroughTheSegmentsAndTriggersTouchedButtons()
    {
        LevelLogic.InitializeSystem();
        var level = Make<LevelLogic>();
        lightningSceneManager menu = null;
        Engine.Build(() =>
        {
            menu = Make<lightningSceneManager>("Menu");
            // Two segments lasting 1 s and 2 s; the second camera sits at x = 10.
            menu.segments = new[] { 1f, 2f }.Select((t, i) => new LightningSegment { cam = Make<Camera>("Cam", menu.transform), time = t }).ToArray();
            menu.segments[1].cam.transform.position = new Vector3(10, 0, 0);
            menu.camParentNormal = Scenes.Make("Normal rig", null).transform;
            menu.camParentVR = Scenes.Make("VR rig", null).transform;
            menu.normalHUDCamera = Make<Camera>("HUD");
            menu.leftVRHUDCamera = Make<Camera>("VR HUD");
            menu.buttonParent = Scenes.Make("Buttons", null, typeof(Canvas)).transform;
            Scenes.Make("Watch", menu.buttonParent, typeof(MenuButton), typeof(WatchRewardedAd));
        });
        var buttons = menu.buttonParent;
        // After the first frame, the segment cameras are expected to be off and the buttons moved
        // under the normal rig with the HUD camera.
        Frame();
        Assert.False(menu.segments[0].cam.gameObject.activeSelf);
        Assert.Same(menu.camParentNormal, buttons.parent);
        Assert.Same(menu.normalHUDCamera, buttons.GetComponent<Canvas>().worldCamera);
        // 33 frames pass the 1 s segment, so the rig is at the second camera. After 63 more frames
        // (3.2 s in total, past 1 + 2 s) it is back at the origin.
        Run(1.1f);
        Assert.Equal(new Vector3(10, 0, 0), menu.camParentNormal.position);
        Run(2.1f);
        Assert.Equal(Vector3.zero, menu.camParentNormal.position);

        // Switching to VR moves the buttons under the VR rig and onto the left VR HUD camera.
        level.mode = CameraController.Mode.VR;
        Run(1.1f);
        Assert.Same(menu.camParentVR, buttons.parent);
        Assert.Equal(new Vector3(10, 0, 0), menu.camParentVR.position);
        Assert.Same(menu.leftVRHUDCamera, buttons.GetComponent<Canvas>().worldCamera);

        // A point one unit off the button triggers no ad load; the button's exact position
        // triggers one.
        menu.MergeTrigger(buttons.Find("Watch").position + new Vector3(1, 0, 0));
        Assert.Empty(MobileAds.loads);
        menu.MergeTrigger(buttons.Find("Watch").position);
        Assert.Single(MobileAds.loads);

        // A scene load held with allowSceneActivation = false is expected to hide the buttons on
        // the next frame.
        Engine.RegisterScene(0, "Menu", () => { });
        Application.LoadLevelAsync(0).allowSceneActivation = false;
        Frame();
        Assert.False(buttons.gameObject.activeSelf);
    }

    /// <summary>
    /// Single throws unless exactly one screen has this name.
    /// </summary>
    static bool Shown(string screen) { return Scenes.screens.Single(s => s.name == screen).activeSelf; }
    /// <summary>
    /// Uses Unity's implicit bool on GameObject, so a failed Find gives false.
    /// </summary>
    static bool MainLoaded { get { return GameObject.Find("Main"); } }

    static void Boot(bool async = false)
    {
        Engine.RegisterScene(0, "Boot", () =>
        {
            Scenes.BuildBoot();
            Scenes.preloader.loadMainSceneAsync = async;
        });
        Engine.RegisterScene(1, Scenes.MainSceneName, () => new GameObject("Main"));
        Engine.LoadScene(0);
    }

    // A build split to an OBB, with the main OBB on the device and on the store.
    static void Split(bool onDevice, bool onStore, string content = "UnityFS bundle")
    {
        GeneratedBuildData.instance.androidData.isSplitToObb = true;
        // A fixed temp folder is deleted first so that files from an earlier test cannot change
        // the result.
        var root = Path.Combine(Path.GetTempPath(), "obb-test");
        if (Directory.Exists(root))
            Directory.Delete(root, true);
        GooglePlayDownloader.expansionFolder = Path.Combine(root, "device");
        GooglePlayDownloader.serverFolder = Path.Combine(root, "store");
        // Null entries stand for "not placed" and are filtered out, so the OBB is written only to
        // the chosen folders.
        foreach (var folder in new[] { onDevice ? GooglePlayDownloader.expansionFolder : null, onStore ? GooglePlayDownloader.serverFolder : null }.Where(f => f != null))
        {
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "main.1.com.example.game.obb"), content);
        }
    }

    /// <summary>
    /// Three cases: the Android editor, iPhone, and Android outside the editor with async loading.
    /// In each, the main scene is expected to be loaded after one frame.
    /// </summary>
    [Theory]
    [InlineData(true, RuntimePlatform.Android, false)]
    [InlineData(false, RuntimePlatform.IPhonePlayer, false)]
    [InlineData(false, RuntimePlatform.Android, true)]
    public void ThePreloaderLoadsTheMainSceneAtOnceInTheEditorOffAndroidOrUnsplit(bool editor, RuntimePlatform platform, bool async)
    {
        Application.isEditor = editor;
        Application.platform = platform;
        Boot(async);
        Assert.True(GoogleMobileAdsManager.Instance);
        Assert.True(Shown("Progress animation"));
        // The non-Android error is expected only for the iPhone case.
        Assert.Equal(platform != RuntimePlatform.Android, errors.Any(e => e.Contains("non android platform: IPhonePlayer")));
        Frame();
        Assert.True(MainLoaded);
    }

    [Fact]
    public void WithThePermissionAnObbOnTheDeviceIsReadAndBackQuits()
    {
        Split(true, false);
        // The permission is already held and the OBB is on the device. Escape requests a quit, yet
        // the main scene still loads.
        AndroidPermissionsManager.granted.UnionWith(Storage);
        Boot();
        Assert.True(Shown("Progress animation"));
        Input.keysDown.Add("escape");
        Frame();
        Assert.True(Application.quitRequested);
        Assert.True(MainLoaded);
    }

    [Fact]
    public void WithoutAnObbTheDownloadFetchesItFromTheStore()
    {
        Split(false, true);
        // The permission is granted only when requested and the OBB is only on the store, so the
        // download panel appears.
        AndroidPermissionsManager.grantedOnRequest.UnionWith(Storage);
        Boot();
        Assert.True(Shown("Download panel"));
        Scenes.preloader.button_quit.onClick.Invoke();
        Assert.True(Application.quitRequested);
        Scenes.preloader.button_download.onClick.Invoke();
        Assert.True(Shown("Downloading"));
        // The main scene is still missing after 12 frames and loaded after 9 more (0.7 s in all).
        Run(0.4f);
        Assert.False(MainLoaded);
        Run(0.3f);
        Assert.True(MainLoaded);
    }

    [Theory]
    [InlineData("refused", "The game's content could not be read.")]
    [InlineData("unreadable", "The game's content could not be read.")]
    [InlineData("no storage", "The game's content is not available.")]
    [InlineData("download", "The download failed.")]
    public void PreloaderErrorsShowTheErrorPanelWithTheirText(string failure, string text)
    {
        // "refused" lacks the permission; "unreadable" puts bad content on the device; "no
        // storage" clears the expansion folder; "download" has no OBB anywhere, so the download
        // fails. All four are checked after 18 frames.
        Split(failure == "unreadable", false, "not a bundle");
        if (failure != "refused")
            AndroidPermissionsManager.granted.UnionWith(Storage);
        if (failure == "no storage")
            GooglePlayDownloader.expansionFolder = null;
        Boot();
        if (failure == "download")
            Scenes.preloader.button_download.onClick.Invoke();
        Run(0.6f);
        Assert.True(Shown("Error panel"));
        Assert.Equal(text, Scenes.preloader.text_error.text);
        Assert.False(MainLoaded);
    }

    [Fact]
    public void TheResourceListsInspectorButtonsFillAndEmptyIt()
    {
        Resources.Add("Prefabs/UI", new GameObject("UI"));
        Resources.Add("Art/Sky", new Texture2D());
        var list = Make<ReferenceResourceList>();
        // Invokes each inspector button declared on `resources`. A "Populate…" label is expected
        // to fill the list with the two added resources, and any other label to empty it.
        foreach (var button in typeof(ReferenceResourceList).GetField("resources").GetCustomAttributes<InspectorButtonAttribute>())
        {
            typeof(ReferenceResourceList).GetMethod(button.methodName).Invoke(list, null);
            Assert.Equal(button.label.StartsWith("Populate") ? 2 : 0, list.resources.Length);
        }
    }
}
