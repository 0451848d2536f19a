/*
 * Exercises the VR controller layer through the test engine: MSDK as a persistent singleton,
 * controller connection and events, launch-URL parsing, touch and Home-button handling, the icon
 * and controller-following components, and the camera controller's start-up and yaw handling. Each
 * test resets MSDK's static controller flag with Fresh and adds fake controllers with Connect. It
 * then drives frames with Frame or Run and checks the results. Static events are unsubscribed
 * before asserting so their handlers do not carry into later tests, and the Camera helper resets
 * MergeCameraController's statics for the same reason.
 */
using System.Collections.Generic;
using Merge;
using UnityEngine;
using Xunit;

public class VrTests : GameTest
{
    // The controllers' initialisation is static in MSDK, so each test starts without it.
    static MSDK Fresh()
    {
        // Clearing the flag means InitControllers must be called again before connected
        // controllers count, as the first test checks.
        SetStatic(typeof(MSDK), "ControllersInitialized", false);
        return MSDK.Instance;
    }

    /// <summary>
    /// Appends a default controller to the static MergeCom list, so repeated calls within a test
    /// accumulate controllers.
    /// </summary>
    static MergeCom.Controller Connect()
    {
        var controller = new MergeCom.Controller();
        MergeCom.controllers.Add(controller);
        return controller;
    }

    [Fact]
    public void MsdkIsOnePersistentInstanceWhoseControllersCountOnceInitialised()
    {
        var msdk = Fresh();
        Assert.Same(msdk, Singleton<MSDK>.Instance);
        Assert.True(MergeCom.initialized);
        // Before InitControllers a connected controller is ignored: the count stays 0 and
        // GetController(0) returns a controller with index -1.
        Connect();
        Assert.False(msdk.IsControllerConnected());
        Assert.Equal(0, msdk.ControllerCount);
        Assert.Equal(-1, msdk.GetController(0).index);

        msdk.InitControllers();
        Assert.True(msdk.IsControllerConnected());
        Assert.Equal(1, msdk.ControllerCount);
        // Indices past the connected count return one shared placeholder with index -1.
        Assert.Same(msdk.GetController(1), msdk.GetController(2));
        Assert.Equal(-1, msdk.GetController(1).index);
        // After a second Connect, index 1 resolves without another InitControllers call.
        Connect();
        Assert.Equal(1, msdk.GetController(1).index);
        Assert.Equal(0, msdk.GetController(0).index);
        Assert.Same(msdk.GetController(0), msdk.GetController(0));

        // Loading another scene must keep the same MSDK; Assert.True(msdk) uses Unity's
        // object-to-bool conversion to check it was not destroyed.
        Engine.RegisterScene(0, "Other", () => new GameObject("Other"));
        Engine.LoadScene(0);
        Assert.Same(msdk, MSDK.Instance);
        Assert.True(msdk);
    }

    [Fact]
    public void ASceneMsdkBesideThePersistentOneDoesNotRun()
    {
        Fresh();
        var count = 0;
        MSDK.VoidDelegate left = () => count++;
        MSDK.TriggerLeftTouchDown += left;
        // The new scene adds a second MSDK; with one began touch, a count of 1 shows only the
        // persistent instance raises TriggerLeftTouchDown.
        Engine.RegisterScene(0, "Other", () => new GameObject("MSDK").AddComponent<MSDK>());
        Engine.LoadScene(0);
        Input.touches = new[] { new Touch { phase = TouchPhase.Began } };
        Frame();
        MSDK.TriggerLeftTouchDown -= left;
        Assert.Equal(1, count);
    }

    [Fact]
    public void ControllerEventsFireOnlyForTheirCase()
    {
        var msdk = Fresh();
        var log = "";
        msdk.OnControllerConnected += n => log += "c" + n;
        msdk.OnControllerDisconnected += n => log += "d" + n;
        msdk.OnControllerCalibrated += n => log += "k" + n;
        // Connected fires for true and disconnected for false, but calibrated fires only for true,
        // so 3 is dropped and the log reads c1d2k4.
        msdk.TriggerControllerEvent(true, 1);
        msdk.TriggerControllerEvent(false, 2);
        msdk.TriggerCalibratedEvent(false, 3);
        msdk.TriggerCalibratedEvent(true, 4);
        Assert.Equal("c1d2k4", log);
    }

    [Fact]
    public void TheOpeningUrlSetsTheFlagsItNames()
    {
        var msdk = Fresh();
        var counts = new List<int>();
        MSDK.URLParametersReceivedDelegate received = list => counts.Add(list.Count);
        MSDK.URLParametersReceived += received;
        // Keys and values compare case-insensitively here: VRMode=TRUE sets VR mode, and the URI
        // value is stored lower-cased as some.app.
        msdk.OpenedWithURL("app://open?VRMode=TRUE&universalmenu=true&hasseenhealthandsafety=true&OriginatingAppURI=Some.App");
        // Ending with UniversalMenu still true shows that maybe does not clear it; the counts 4
        // and 3 show the bare flag key is not passed on, and a URL with no query raises no event.
        msdk.OpenedWithURL("app://open?vrmode=false&universalmenu=maybe&hasseenhealthandsafety=FALSE&flag");
        msdk.OpenedWithURL("app://open");
        MSDK.URLParametersReceived -= received;

        Assert.False(MSDK.VRMode);
        Assert.True(MSDK.UniversalMenu);
        Assert.False(MSDK.HasSeenHealthAndSafety);
        Assert.Equal("some.app", MSDK.OriginatingAppURI);
        Assert.Equal(new[] { 4, 3 }, counts);
    }

    [Fact]
    public void TouchesTheHomeButtonTheHeadingAndQuitReachTheirTargets()
    {
        var msdk = Fresh();
        var sides = "";
        MSDK.VoidDelegate left = () => sides += "L", right = () => sides += "R";
        MSDK.TriggerLeftTouchDown += left;
        MSDK.TriggerRightTouchDown += right;
        // With width 1000 the touch at x 900 goes right and the one at x 100 goes left, giving RL
        // in touch order; the Moved touch fires nothing.
        Screen.width = 1000;
        Input.touches = new[]
        {
            new Touch { phase = TouchPhase.Began, position = new Vector2(900, 100) },
            new Touch { phase = TouchPhase.Began, position = new Vector2(100, 800) },
            new Touch { phase = TouchPhase.Moved, position = new Vector2(100, 100) }
        };
        Frame();
        MSDK.TriggerLeftTouchDown -= left;
        MSDK.TriggerRightTouchDown -= right;
        Assert.Equal("RL", sides);

        MSDK.CurrentAppURI = "game://";
        msdk.InitControllers();
        var controller = Connect();
        // Nothing is opened in the frame Home is released; the home URL follows one frame later,
        // carrying the current app URI as originatingapp.
        controller.held.Add("Home");
        Frame();
        controller.held.Clear();
        Frame();
        Assert.Empty(Application.openedURLs);
        Frame();
        Assert.Equal(new[] { "syvonocommergestart://home?universalmenu=true&vrmode=true&originatingapp=game://" }, Application.openedURLs);

        // The heading is kept both in MSDK and in PlayerPrefs as its string form.
        msdk.SetUserBaseHeading(12.5f);
        Assert.Equal(12.5f, MSDK.UserBaseHeading);
        Assert.Equal(12.5f.ToString(), PlayerPrefs.GetString("userbaseheading"));
        // OnApplicationQuit must reach MergeCom through the broadcast.
        Engine.Broadcast("OnApplicationQuit");
        Assert.True(MergeCom.applicationQuit);
    }

    [Fact]
    public void TheIconsShowConnectionAndCalibrationAndTurnWithTheController()
    {
        Fresh();
        var controller = Make<MatchControllerOrientation>("Controller");
        controller.targetTransform = new GameObject("Target").transform;
        controller.transform.rotation = Quaternion.Euler(0, 30, 0);
        var icons = new GameObject("Icons", typeof(Animator));
        var container = Scenes.Make("Calibration-container", icons.transform);
        var indicator = Scenes.Make("Calibration-indicator", container.transform, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
        icons.AddComponent<ControllerStateIcons>();
        var bare = new GameObject("Bare", typeof(Animator), typeof(ControllerStateIcons));
        var animator = icons.GetComponent<Animator>();

        // At 1.5 seconds with no controller the icons show Connecting in red, and the container's
        // z angle matches the controller's 30 degree yaw.
        Run(1.5f);
        Assert.Equal("Controller-Connecting", animator.state);
        Assert.Equal(Color.red, indicator.color);
        Assert.Equal(30f, container.transform.rotation.eulerAngles.z, 3);
        // After 14 more seconds, 15.5 in total, the state becomes Not-Connected; Bare, lacking the
        // calibration container, never gets an animator state.
        Run(14);
        Assert.Equal("Controller-Not-Connected", animator.state);
        Assert.Null(bare.GetComponent<Animator>().state);

        // A calibrated controller plus InitControllers turns the indicator green within 2 seconds.
        Connect().calibrated = true;
        MSDK.Instance.InitControllers();
        Run(2);
        Assert.Equal("Controller-Connected", animator.state);
        Assert.Equal(Color.green, indicator.color);
    }

    [Fact]
    public void TheControllerObjectTakesTheControllersOrientationRelativeToItsTarget()
    {
        Fresh();
        var main = new GameObject("Main", typeof(Camera));
        main.tag = "MainCamera";
        main.transform.rotation = Quaternion.Euler(0, 90, 0);
        var follower = Make<MatchControllerOrientation>();
        // Before InitControllers the follower already targets the main camera but keeps the
        // identity rotation.
        Connect().orientation = Quaternion.Euler(10, 0, 0);
        Frame();
        Assert.Same(main.transform, follower.targetTransform);
        Assert.Equal(Quaternion.identity, follower.transform.rotation);

        MSDK.Instance.InitControllers();
        Frame();
        // Afterwards rotation is the target's rotation times the controller's: 90 degrees yaw,
        // then 10 degrees pitch.
        Assert.Equal(Quaternion.Euler(0, 90, 0) * Quaternion.Euler(10, 0, 0), follower.transform.rotation);

        // With a CameraController present, a new follower targets its normalCamera instead of the
        // main camera.
        var rig = Make<CameraController>();
        rig.normalCamera = new GameObject("Camera").transform;
        var second = Make<MatchControllerOrientation>();
        Frame();
        Assert.Same(rig.normalCamera, second.targetTransform);
    }

    [Fact]
    public void TheTestAndWeaponComponentsInitialiseTheControllersAndWeaponsColourWhatTheyTouch()
    {
        var msdk = Fresh();
        Connect();
        var test = Make<TestAEnableControllers>();
        Frame();
        Assert.True(msdk.IsControllerConnected());
        // The static event field is read by reflection to check that the test component subscribed
        // to it.
        Assert.Contains(((System.Delegate)Get(typeof(MSDK), "URLParametersReceived")).GetInvocationList(), d => d.Target == test);

        Fresh();
        var weapon = Make<WeaponController>();
        Frame();
        Assert.True(msdk.IsControllerConnected());
        var box = new GameObject("Box", typeof(Renderer));
        // Collision enter colours the touched box green and collision exit colours it gray.
        weapon.gameObject.SendMessage("OnCollisionEnter", new Collision(box));
        Assert.Equal(Color.green, box.GetComponent<Renderer>().material.color);
        weapon.gameObject.SendMessage("OnCollisionExit", new Collision(box));
        Assert.Equal(Color.gray, box.GetComponent<Renderer>().material.color);
    }

    /// <summary>
    /// Resets the camera controller's statics, adds the LevelLogic it reads, and builds the
    /// controller on an object with 30 degree yaw, counting Event_CameraInitialized into
    /// initialized[0]; the array lets the lambda write to the caller's counter.
    /// </summary>
    static MergeCameraController Camera(int[] initialized)
    {
        SetStatic(typeof(MergeCameraController), "rotationSet", false);
        SetStatic(typeof(MergeCameraController), "defaultYaw", -1f);
        Make<LevelLogic>();
        var cam = new GameObject("Cam");
        cam.transform.localRotation = Quaternion.Euler(0, 30, 0);
        MergeCameraController controller = null;
        Engine.Build(() =>
        {
            controller = cam.AddComponent<MergeCameraController>();
            controller.Event_CameraInitialized += () => initialized[0]++;
        });
        return controller;
    }

    [Fact]
    public void TheCameraFadesInFollowsTheHeadsetAndResetsForwardForVR()
    {
        var initialized = new int[1];
        var cam = Camera(initialized);
        Assert.Equal(1, initialized[0]);
        Assert.True(MergeScreenManager.initialized);
        Assert.True(Input.gyro.enabled);
        // The initial yaw is taken from the object's 30 degree rotation.
        Assert.Equal(30f, MergeCameraController.initialYaw, 3);
        Frame();
        Assert.True(cam.GetComponent<MergeFade>().alpha < 1);
        Assert.Equal(Quaternion.Euler(0, 30, 0), cam.transform.localRotation);

        // RotateCamera adds 10 degrees to the base yaw and the headset orientation is applied
        // after it, giving yaw 40 then pitch 20.
        cam.RotateCamera(new Vector3(0, 10, 0));
        AndroidJavaObject.headsetOrientation = Quaternion.Euler(20, 0, 0);
        Frame();
        Assert.Equal(Quaternion.Euler(0, 40, 0) * Quaternion.Euler(20, 0, 0), cam.transform.localRotation);

        // In VR mode the manual yaw is dropped and the base returns to the initial 30 degrees.
        LevelLogic.instance.mode = CameraController.Mode.VR;
        Frame();
        Assert.Equal(Quaternion.Euler(0, 30, 0) * Quaternion.Euler(20, 0, 0), cam.transform.localRotation);
        AndroidJavaObject.headsetOrientation = Quaternion.identity;
        Frame();
        cam.RotateCamera(new Vector3(0, 10, 0));
        // Unpausing in the editor keeps the manual 10 degrees, giving 40; outside the editor it
        // resets to 30.
        Application.isEditor = true;
        Engine.Broadcast("OnApplicationPause", false);
        Frame();
        Assert.Equal(Quaternion.Euler(0, 40, 0), cam.transform.localRotation);
        Application.isEditor = false;
        Engine.Broadcast("OnApplicationPause", false);
        Frame();
        Assert.Equal(Quaternion.Euler(0, 30, 0), cam.transform.localRotation);

        // Without gyroscope support the headset pitch is not applied after ResetForwardDirection,
        // leaving plain 30 degree yaw.
        SystemInfo.supportsGyroscope = false;
        AndroidJavaObject.headsetOrientation = Quaternion.Euler(20, 0, 0);
        cam.ResetForwardDirection();
        Frame();
        Assert.Equal(Quaternion.Euler(0, 30, 0), cam.transform.localRotation);
    }

    [Fact]
    public void WithALocationServiceTheCameraWaitsForACompassHeadingOrGivesUp()
    {
        // With a location service, the camera does not initialise while the heading is 0; a
        // nonzero heading lets it finish within 0.1 seconds.
        SystemInfo.supportsLocationService = true;
        var initialized = new int[1];
        Camera(initialized);
        Run(1);
        Assert.Equal(0, initialized[0]);
        Input.compass.magneticHeading = 90;
        Run(0.1f);
        Assert.Equal(1, initialized[0]);

        Input.compass.magneticHeading = 0;
        // With the heading left at 0, the second camera gives up between 6.5 and 7 seconds,
        // bringing the count to 2.
        Camera(initialized);
        Run(6.5f);
        Assert.Equal(1, initialized[0]);
        Run(0.5f);
        Assert.Equal(2, initialized[0]);
    }
}
