/*
 * Tests the HUD. LoadHud registers the scenes, loads scene 1, runs 0.1 s and returns UIChair's
 * canvas. The tests cover the single UIChair and its mode-dependent camera, how dialogs replace
 * one another, canvas orientation, the typewriter win screen, the subtitle text panel, the version
 * displayer, the fps display, UIDraggable, the HUD that detaches from the head, and the debug
 * widget. Most assertions check which screen objects are active and what text they hold after
 * given frames.
 */
using System.Collections.Generic;
using System.Linq;
using DALVERO.Core.UI;
using DALVERO.SharedCore;
using Merge;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class HudTests : GameTest
{
    static Canvas LoadHud()
    {
        Scenes.Register();
        Engine.LoadScene(1);
        Run(0.1f);
        return UIChair.instance.GetComponentInChildren<Canvas>();
    }

    static bool Shown(Component c) { return c.gameObject.activeSelf; }

    [Fact]
    public void OneUIChairRunsWithTheHudCameraOfTheModeAndClearsItselfOnDestroy()
    {
        var canvas = LoadHud();
        var chair = UIChair.instance;
        // A second UIChair is expected to remove itself, so the returned component compares as
        // false and the instance stays the first one.
        Assert.False(Make<UIChair>());
        Assert.Same(chair, UIChair.instance);

        Frame();
        Assert.Equal("HUD Camera", canvas.worldCamera.name);
        LevelLogic.instance.mode = CameraController.Mode.VR;
        Frame();
        Assert.Equal("VR HUD Camera", canvas.worldCamera.name);

        Object.Destroy(chair.gameObject);
        // ReferenceEquals bypasses Unity's overloaded ==, so this checks that the static field was
        // really cleared. The static calls after it must not throw with no instance.
        Assert.True(ReferenceEquals(UIChair.instance, null));
        UIChair.DoDialog1B(Text("t"), Text("b"), null, null);
        UIChair.DoContinueScreen();
    }

    [Fact]
    public void EachDialogHidesTheOthersButTheSubtitleAndGetsItsContent()
    {
        LoadHud();
        // The subtitle is shown first; the later dialogs hide one another but leave it on, as the
        // final assert checks.
        UIChair.ShowSubtitle(Text("Listen"));
        var pressed = "";
        UIChair.DoDialog2B(Text("Two"), Text("Body"), () => pressed += "a", () => pressed += "b");
        Assert.Equal(new[] { "Two", "Body", "OK", "Retry" }, new[] { Scenes.dialog2b.title.text, Scenes.dialog2b.body.text,
            Scenes.dialog2b.buttonLabels[0].text, Scenes.dialog2b.buttonLabels[1].text });
        Scenes.dialog2b.buttons[0].onClick.Invoke();
        Scenes.dialog2b.buttons[1].onClick.Invoke();
        Assert.Equal("ab", pressed);

        UIChair.DoDialog1B(Text("One"), Text("Body"), () => pressed += "c", Text("Go"));
        Assert.False(Shown(Scenes.dialog2b));
        Assert.Equal("Go", Scenes.dialog1b.buttonLabels[0].text);
        // Only the first of the first two map markers is expected to be active.
        Assert.Equal(new[] { true, false }, Scenes.dialog1b.mapMarkers.Take(2).Select(m => m.activeSelf));

        UIChair.DoDialogTypewriter(Text("Type"), Text("Body"), null, null);
        Assert.False(Shown(Scenes.dialog1b));
        UIChair.OpenPauseMenu(() => pressed += "r", () => pressed += "t", Text("Paused"));
        Assert.False(Shown(Scenes.dialogTypewriter));
        Assert.Equal("Paused", Scenes.pauseMenu.body.text);
        // Button 1 invokes the second callback, adding "t" after the earlier "ab".
        Scenes.pauseMenu.buttons[1].onClick.Invoke();
        Assert.Equal("abt", pressed);
        UIChair.DoContinueScreen();
        Assert.False(Shown(Scenes.pauseMenu));
        UIChair.DoWinScreen(Scenes.Entry("Won"), new List<ManagedEntryRef>(), null);
        // Showing the win screen is expected to hide the continue screen.
        Assert.False(Scenes.continueScreen.activeSelf);
        Assert.True(Shown(Scenes.winScreen));
        // HideAll takes effect after a frame, and the subtitle survives it.
        UIChair.HideAll();
        Frame();
        Assert.False(Shown(Scenes.winScreen));
        Assert.True(UIChair.IsSubtitleOn());
    }

    [Fact]
    public void TheCanvasFacesTheActiveCameraKeepingOnlyTheYawInVRAndFollowsItUnderASubtitle()
    {
        var canvas = LoadHud();
        var cam = CameraController.instance.activeCamera;
        // In normal mode the canvas copies the camera's local position and full rotation.
        cam.localPosition = new Vector3(1, 2, 3);
        cam.rotation = Quaternion.Euler(30, 45, 10);
        UIChair.SetRotation();
        Assert.Equal(new Vector3(1, 2, 3), canvas.transform.localPosition);
        Assert.Equal(cam.rotation, canvas.transform.rotation);

        // While a subtitle shows, the canvas follows the camera each frame. After HideSubtitle it
        // keeps the 90° yaw even though the camera turns to 10°.
        UIChair.ShowSubtitle(Text("Psst"));
        cam.rotation = Quaternion.Euler(0, 90, 0);
        Frame();
        Assert.Equal(cam.rotation, canvas.transform.rotation);
        UIChair.HideSubtitle();
        Assert.False(UIChair.IsSubtitleOn());
        cam.rotation = Quaternion.Euler(0, 10, 0);
        Frame();
        Assert.Equal(Quaternion.Euler(0, 90, 0), canvas.transform.rotation);

        // In VR only the yaw is kept: Euler(30, 60, 10) becomes Euler(0, 60, 0).
        LevelLogic.instance.mode = CameraController.Mode.VR;
        CameraController.instance.activeCamera.rotation = Quaternion.Euler(30, 60, 10);
        UIChair.SetRotation();
        Assert.Equal(Quaternion.Euler(0, 60, 0), canvas.transform.rotation);
    }

    [Fact]
    public void TheTypewriterScreenTypesTheValidTextsIntoStackedSlotsThenContinues()
    {
        LoadHud();
        var screen = Scenes.winScreen;
        var slots = (TypewriterShader[])Get(screen, "typewriterTexts");
        var continued = 0;
        // The entries are a two-line first text (60 x's, then "two"), a default entry, "three" and
        // "four". A default title is expected to give an empty title text.
        screen.Show(default(ManagedEntryRef), new List<ManagedEntryRef> { Scenes.Entry(new string('x', 60) + "\ntwo"),
            default(ManagedEntryRef), Scenes.Entry("three"), Scenes.Entry("four") }, () => continued++);
        Assert.Equal("", ((UIText)Get(screen, "title")).text);
        Assert.True(slots.All(s => !Shown(s)));

        // Slot 0 starts typing on the first frame. After 63 frames slot 1 is still hidden; a click
        // finishes slot 0, and one frame later slot 1 appears at y = -42.
        Frame();
        Assert.Equal(TypewriterShader.WriterState.InProgress, slots[0].State);
        Run(2.1f);
        Assert.False(Shown(slots[1]));
        Input.mouseButtonsDown.Add(0);
        Frame();
        Assert.Equal(TypewriterShader.WriterState.Finished, slots[0].State);
        Frame();
        Assert.True(Shown(slots[1]));
        Assert.Equal(-42f, ((RectTransform)slots[1].transform).anchoredPosition.y);

        // The continue callback has not run after 6.5 s; it runs exactly once after 24 more
        // frames.
        Run(6.5f);
        Assert.Equal(0, continued);
        Assert.False(Shown(slots[2]));
        Run(0.8f);
        Assert.Equal(1, continued);

        screen.Show(default(ManagedEntryRef), new List<ManagedEntryRef> { Scenes.Entry("again") }, null);
        // After Hide(1), slot 0 is hidden on the next frame and the screen is inactive 1.1 s
        // later.
        screen.Hide(1);
        Frame();
        Assert.False(Shown(slots[0]));
        Run(1.1f);
        Assert.False(Shown(screen));
    }

    [Fact]
    public void WithoutAFaderTheTypewriterScreenHidesAtOnce()
    {
        LoadHud();
        // With the Fader removed, Hide is expected to deactivate the screen at once, even with an
        // argument of 3.
        Object.Destroy(Scenes.winScreen.GetComponent<Fader>());
        Scenes.winScreen.Show(Scenes.Entry("Won"), null, null);
        Scenes.winScreen.Hide(3);
        Assert.False(Shown(Scenes.winScreen));
    }

    [Fact]
    public void TheTextPanelTypesItsEntryAndANullEntryLeavesIt()
    {
        LoadHud();
        var panel = Scenes.subtitlePanel;
        // MakeActive(null) keeps a deactivated panel hidden but leaves an active one shown. A real
        // entry is typed out within 0.2 s.
        panel.Deactivate();
        panel.MakeActive(null);
        Assert.False(Shown(panel));
        panel.MakeActive(Text("Hi"));
        Run(0.2f);
        Assert.Equal("Hi", panel.GetComponentInChildren<Text>().text);
        panel.MakeActive(null);
        Assert.True(Shown(panel));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void TheVersionDisplayerClearsAndHidesItsText(bool withText)
    {
        var text = Make<Text>();
        text.text = "1.0";
        VersionDisplayer displayer = null;
        Engine.Build(() =>
        {
            displayer = Make<VersionDisplayer>();
            // With a text, the displayer clears it and hides itself. Without one, it stays active
            // and the text keeps "1.0".
            displayer.m_versionText = withText ? text : null;
        });
        Assert.Equal(!withText, Shown(displayer));
        Assert.Equal(withText ? "" : "1.0", text.text);
    }

    [Fact]
    public void TheFpsDisplayAveragesAndColoursByTheSlowestRecentFrame()
    {
        var fps = Make<fpsDisplay>();
        fps.popDisplayTime = 0.05f;
        var text = fps.GetComponent<Text>();
        // A 0.1 s frame sets the text to "1" with the below20 colour.
        Engine.Frame(0.1f);
        Assert.Equal("1", text.text);
        Assert.Equal(fps.below20, text.color);
        // Once a 0.2 s frame has been seen, the colour is below10.
        Engine.Frame(0.2f);
        Engine.Frame(0f);
        Assert.Equal("1", text.text);
        Assert.Equal(fps.below10, text.color);

        // After a 0.01 s frame the text is "11". The colour stays below10 until five more short
        // frames give noSpikes, then a 0.2 s frame gives below10 and a 1/25 s frame gives below30.
        Engine.Frame(0.01f);
        Assert.Equal("11", text.text);
        Assert.Equal(fps.below10, text.color);
        for (var i = 0; i < 5; i++)
            Engine.Frame(0.01f);
        Assert.Equal(fps.noSpikes, text.color);
        Engine.Frame(0.2f);
        Assert.Equal(fps.below10, text.color);
        Engine.Frame(1 / 25f);
        Assert.Equal(fps.below30, text.color);
    }

    [Fact]
    public void DraggingMovesThePanelByThePointersWorldMovement()
    {
        var drag = Scenes.Make("Panel", Make<Canvas>().transform, typeof(RectTransform)).AddComponent<UIDraggable>();
        var pointer = new PointerEventData();
        // Sets the pointer's raycast world position; the drag is expected to follow changes in
        // that position.
        System.Action<float, float> at = (x, y) => pointer.pointerCurrentRaycast = new RaycastResult { worldPosition = new Vector3(x, y, 0) };
        at(1, 1);
        // Dragging from (1,1) to (3,2) moves the panel by (2,1). The next drag starts from a fresh
        // reference point, so (10,10) to (11,10) adds only (1,0).
        drag.OnBeginDrag(pointer);
        at(3, 2);
        drag.OnDrag(pointer);
        Assert.Equal(new Vector3(2, 1, 0), drag.transform.position);
        drag.OnEndDrag(pointer);
        at(10, 10);
        drag.OnBeginDrag(pointer);
        at(11, 10);
        drag.OnDrag(pointer);
        Assert.Equal(new Vector3(3, 1, 0), drag.transform.position);

        // A draggable with no Canvas above it is expected to stay at the origin on begin drag.
        var loose = Scenes.Make("Loose", null, typeof(RectTransform)).AddComponent<UIDraggable>();
        drag.OnBeginDrag(pointer);
        loose.OnBeginDrag(pointer);
        Assert.Equal(Vector3.zero, loose.transform.position);
    }

    [Fact]
    public void TheHudDetachesAndEasesDownWhileTheHeadLooksUp()
    {
        var head = new GameObject("Head");
        UIHUDManager hud = null;
        Engine.Build(() =>
        {
            hud = Make<UIHUDManager>("HUD");
            // The HUD panel starts at local y = 1, and `attachToObject` is set to the head.
            Scenes.Make("HUD Panel", hud.transform).transform.localPosition = new Vector3(0, 1, 0);
            Scenes.Set(hud, "attachToObject", head);
        });
        // After one frame the HUD is parented to the head at local (0, -2.7, 0).
        Frame();
        Assert.Same(head.transform, hud.transform.parent);
        Assert.Equal(new Vector3(0, -2.7f, 0), hud.transform.localPosition);

        // Pitching the head up by 45° detaches the HUD within 2 s and eases the panel to y = 0.7.
        // Levelling the head reattaches it within 3 s and restores y = 1.
        head.transform.rotation = Quaternion.Euler(-45, 0, 0);
        Run(2);
        Assert.Null(hud.transform.parent);
        Assert.Equal(new Vector3(0, 0.7f, 0), hud.transform.Find("HUD Panel").localPosition);

        head.transform.rotation = Quaternion.identity;
        Run(3);
        Assert.Same(head.transform, hud.transform.parent);
        Assert.Equal(new Vector3(0, 1, 0), hud.transform.Find("HUD Panel").localPosition);
    }

    [Fact]
    public void TheDebugWidgetTogglesWithDOrSquareAndShowsInFrontOfTheRaycastCamera()
    {
        // The widget is expected to clear this text on creation and to log a controller count of
        // 0, since no controllers exist yet.
        new GameObject("DebugTxt", typeof(Text)).GetComponent<Text>().text = "old";
        new GameObject("CameraRaycast", typeof(Camera));
        var main = new GameObject("Main", typeof(Camera));
        main.tag = "MainCamera";
        main.transform.position = new Vector3(0, 0, -1);
        MSDK.Instance.InitControllers();
        var widget = new GameObject("Debug", typeof(Canvas), typeof(UIWidgetDebug));
        Assert.Equal("", GameObject.Find("DebugTxt").GetComponent<Text>().text);
        Assert.EndsWith("Controller Count: 0", (string)Get(widget.GetComponent<UIWidgetDebug>(), "systemLogString"));

        // "d" hides the widget's canvas. A controller holding Square shows it again at (0,0,3),
        // facing forward.
        Input.keysDown.Add("d");
        Frame();
        Assert.False(widget.GetComponent<Canvas>().enabled);
        var controller = new MergeCom.Controller();
        MergeCom.controllers.Add(controller);
        controller.held.Add("Square");
        Run(0.1f);
        Assert.True(widget.GetComponent<Canvas>().enabled);
        Assert.Equal(new Vector3(0, 0, 3), widget.transform.position);
        Assert.Equal(Quaternion.identity, widget.transform.rotation);
    }
}
