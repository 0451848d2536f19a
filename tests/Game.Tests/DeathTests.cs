/*
 * Follows a death from the monster's pounce through the jump scare to what comes next: the
 * tutorial's recovery, a continue offer backed by a rewarded video, or a restart. Scare plays a
 * chapter, pounces and runs JumpScare, which builds a JumpScareCam with a normal and a VR camera
 * and a length of 1. Offer brings chapter 1 to WAIT_FOR_AD_OFFER, and Watch presses the continue
 * screen's Watch button. Later tests cover retrying from any state and the escape key used as the
 * back button.
 */
using System.Linq;
using DarkTonic.MasterAudio;
using GoogleMobileAds.Api;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;
using Xunit;

public class DeathTests : GameTest
{
    /// <summary>
    /// Set by JumpScare and read by the tests that follow it.
    /// </summary>
    JumpScareCam cam;

    void Scare(int chapter, bool vr = false)
    {
        Play(chapter);
        if (vr)
            LevelLogic.instance.mode = CameraController.Mode.VR;
        P.Pounce();
        Frame();
        JumpScare();
    }

    void JumpScare()
    {
        cam = Make<JumpScareCam>("Scare");
        cam.normalCamera = Make<Camera>("Normal", cam.transform);
        cam.vrCamera = Make<Camera>("VR", cam.transform);
        cam.length = 1;
        cam.gameObject.SetActive(false);
        P.JumpScare(cam, Monster.Type.None);
        Frame();
    }

    // Dead with three pages, in the kitchen, waiting on the continue offer.
    void Offer()
    {
        Scare(1);
        // Two more pages on top of the intro's one make three.
        CollectionManager.instance.CollectOne("page", "a");
        CollectionManager.instance.CollectOne("page", "b");
        RunUntil(() => State == Progression.State.WAIT_FOR_AD_OFFER);
        LevelLogic.InitializeSystem();
    }

    void Watch()
    {
        Scenes.continueScreen.transform.Find("Watch").GetComponent<Button>().onClick.Invoke();
        Run(0.1f);
    }

    [Fact]
    public void APounceLeadsToTheJumpScareWhichCountsTheDeath()
    {
        Play(1);
        // The player hides and a monster is dead before the pounce. The death is then counted for
        // night 1 under the None type and as a death while hiding, and the monster is revived.
        Scenes.kitchen.safeNode.player.hiding = true;
        var monster = Make<Monster>("Monster");
        monster.Die();
        P.Pounce();
        Frame();
        Assert.Equal(Progression.State.MONSTER_POUNCE, State);
        // The pounce locks the LookyLoos.
        Assert.True(PlayerNodeController.instance.lookyLoosLocked);

        JumpScare();
        Assert.Equal(Progression.State.JUMP_SCARE, State);
        Assert.True(cam.normalCamera.gameObject.activeSelf);
        Assert.False(cam.vrCamera.gameObject.activeSelf);
        Assert.Equal(new[] { "None_1", "PlayerDeaths_1", "PlayerDeathsWhileHiding_1" },
            Analytics.events.Select(e => e.Key).Where(k => k.EndsWith("_1")));
        Assert.True(monster.gameObject.activeSelf);
        Assert.Equal(1, Get(P, "nightDeaths"));
    }

    [Fact]
    public void TheTutorialRecoversFromTheScareWithTheTypewriter()
    {
        Scare(0);
        // After the scare's 1 s length the tutorial resumes play without a restart: the scare
        // camera is off and the typewriter dialog shows its line.
        Run(1.1f);
        Assert.Equal(Progression.State.PLAY, State);
        Assert.False(cam.gameObject.activeSelf);
        Assert.True(Scenes.dialogTypewriter.gameObject.activeSelf);
        Assert.Equal("Breathe. The monster is gone for now.", Scenes.dialogTypewriter.body.text);
    }

    [Fact]
    public void WithAdsAndAPageTheContinueOfferWaitsAndInVRTheChapterRestarts()
    {
        Scare(1);
        RunUntil(() => State != Progression.State.JUMP_SCARE);
        Assert.Equal(Progression.State.WAIT_FOR_AD_OFFER, State);
        Assert.True(Scenes.continueScreen.activeSelf);
        // With ads and a page, the offer does not time out: a further second leaves the state at
        // WAIT_FOR_AD_OFFER.
        Run(1f);
        Assert.Equal(Progression.State.WAIT_FOR_AD_OFFER, State);

        // The same death in VR mode restarts the chapter instead of offering.
        Scare(1, true);
        Assert.True(cam.vrCamera.gameObject.activeSelf);
        RunUntil(() => State != Progression.State.JUMP_SCARE);
        Assert.Equal(Progression.State.RESTART, State);
    }

    [Fact]
    public void WithoutAdsTheChapterRestartsWithItsSubtitleAndVoiceLine()
    {
        // A model that cannot play ads, as in AdsTests.
        SystemInfo.deviceModel = "Kindle Fire";
        Scare(1);
        RunUntil(() => State != Progression.State.JUMP_SCARE);
        Assert.Equal(Progression.State.RESTART, State);
        Assert.True(UIChair.IsSubtitleOn());
        // FinishImmediate completes the typewriter so that the full line can be read.
        Scenes.subtitlePanel.GetComponentInChildren<DALVERO.Core.UI.TypewriterShader>().FinishImmediate();
        Assert.Equal("Again. Find the pages.", Scenes.subtitlePanel.GetComponentInChildren<Text>().text);
        Assert.Contains(MasterAudio.playing, s => s.group == "restart");
        // Play resumes a frame later; within a second the restart voice line ends and iSoundDone
        // is true.
        Frame();
        Assert.Equal(Progression.State.PLAY, State);
        Run(1f);
        Assert.DoesNotContain(MasterAudio.playing, s => s.group == "restart");
        Assert.True((bool)Get(P, "iSoundDone"));
    }

    [Fact]
    public void ARewardedVideoKeepsThePagesAndReturnsThePlayerToTheRoomsSafeNode()
    {
        Offer();
        // The served "Saved progress" reward loads the video on AD_UNIT_ID_3 and continues the
        // chapter. The three pages are kept and the player stays at the safe node of the room they
        // are in.
        MobileAds.Serve("Saved progress", 1);
        PlayerNodeController.instance.currentNode = Scenes.kitchen.safeNode;
        Watch();
        Assert.Equal("ca-app-pub-0000000000000000/AD_UNIT_ID_3", MobileAds.loads.Single().adUnitId);
        Assert.Equal(Progression.State.PLAY, State);
        Assert.Equal(3, CollectionManager.instance.GetNumCollected("page"));
        Assert.Same(Scenes.kitchen.safeNode, PlayerNodeController.instance.currentNode);
        Assert.False(Scenes.continueScreen.activeSelf);
    }

    [Fact]
    public void AnOfferWithNoFillOrNoRewardRestartsFromScratch()
    {
        Offer();
        // With nothing served, Watch still resumes play but the chapter starts over, back to the
        // intro's single page.
        Watch();
        Assert.Equal(Progression.State.PLAY, State);
        Assert.Equal(1, CollectionManager.instance.GetNumCollected("page"));

        Offer();
        // A null reward from the video handler leads to RESTART.
        GoogleMobileAdsManager.Instance.HandleRewardBasedVideoRewarded(null, null);
        Frame();
        Assert.Equal(Progression.State.RESTART, State);
    }

    [Theory]
    [InlineData("RetryButton")]
    [InlineData("ButtonClicked")]
    [InlineData("Trigger")]
    public void RetryRestartsTheChapterFromAnyState(string how)
    {
        Play(1);
        P.Win();
        Frame();
        var reset = Make<ResetLevel>();
        // All three routes to a retry end at START, even from VICTORY.
        if (how == "RetryButton")
            P.RetryButton();
        else if (how == "ButtonClicked")
            reset.ButtonClicked();
        else
            reset.SendMessage("Trigger");
        Frame();
        Assert.Equal(Progression.State.START, State);
    }

    [Fact]
    public void TheBackButtonPausesInPlayAndGoesToTheMenuFromPause()
    {
        Play(1);
        // Escape in PLAY pauses; escape in PAUSE loads the menu and destroys that Progression.
        Input.keysDown.Add("escape");
        Run(0.1f);
        Assert.Equal(Progression.State.PAUSE, State);
        var paused = P;
        Input.keysDown.Add("escape");
        Frame();
        Assert.False(paused);

        Offer();
        var offering = P;
        Input.keysDown.Add("escape");
        Frame();
        // In WAIT_FOR_AD_OFFER escape has no action and logs an error, yet the Progression is
        // still destroyed.
        Assert.Contains(errors, e => e.Contains("action for state not defined: WAIT_FOR_AD_OFFER"));
        Assert.False(offering);
    }

    [Fact]
    public void TheBackButtonIsOnlyHandledOnAndroid()
    {
        // On iPhone escape is ignored and play continues.
        Application.platform = RuntimePlatform.IPhonePlayer;
        Play(1);
        Input.keysDown.Add("escape");
        Run(0.1f);
        Assert.Equal(Progression.State.PLAY, State);
    }
}
