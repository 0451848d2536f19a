/*
 * Tests the ads manager that LevelLogic.InitializeSystem creates. Each test gets the manager
 * through Manager, drives it through its request, show and handler methods, and then reads what
 * the test doubles recorded: ads in MobileAds.loads, sounds in MasterAudio.playing, and calls on
 * the static AdFailedToDisplay and RewardedAdCompletedWithObject events. SystemInfo's model and
 * memory decide whether ads may play at all. The last two tests cover the offers dialog's tabs and
 * the reverse-controls toggle.
 */
using System.Linq;
using DarkTonic.MasterAudio;
using GoogleMobileAds.Api;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class AdsTests : GameTest
{
    /// <summary>
    /// The tests rely on InitializeSystem to create the manager before Instance is read; calling it
    /// again keeps the same instance, as the first test checks.
    /// </summary>
    GoogleMobileAdsManager Manager()
    {
        LevelLogic.InitializeSystem();
        return GoogleMobileAdsManager.Instance;
    }

    [Fact]
    public void TheSystemMakesOnePersistentAdsManager()
    {
        var manager = Manager();
        // Creating the manager is expected to have set MobileAds.appId to the configured app id.
        Assert.Equal("ca-app-pub-0000000000000000~0000000000", MobileAds.appId);
        // The manager must survive loading another scene; Assert.True on a Unity object checks
        // that it has not been destroyed.
        Engine.RegisterScene(0, "Other", () => new GameObject("Other"));
        Engine.LoadScene(0);
        Assert.True(manager);

        // A second manager component is expected to destroy itself, so only the first one lives.
        var second = Make<GoogleMobileAdsManager>();
        Assert.False(second);
        LevelLogic.InitializeSystem();
        Assert.Same(manager, GoogleMobileAdsManager.Instance);
    }

    [Theory]
    [InlineData("Kindle Fire HD", 2048, false)]
    [InlineData("Phone", 599, false)]
    [InlineData("Phone", 600, true)]
    public void AdsPlayOnlyOffKindlesWithSixHundredMegabytes(string model, int memory, bool canPlay)
    {
        // In these cases the first model is refused even with 2048 MB, and other models need at
        // least 600 MB, so 599 fails and 600 passes.
        SystemInfo.deviceModel = model;
        SystemInfo.systemMemorySize = memory;
        Assert.Equal(canPlay, GoogleMobileAdsManager.CanPlayAds);
    }

    [Fact]
    public void RequestsAreChildDirectedRatedPGAndReplaceThePreviousAd()
    {
        var manager = Manager();
        var failures = 0;
        GoogleMobileAdsManager.AdFailedToDisplay += () => failures++;
        manager.RequestBanner("banner", "ios");
        manager.RequestBanner("banner2", "ios");
        manager.RequestInterstitial("inter", "ios");
        manager.RequestInterstitial("inter2", "ios");

        // Each request loads a new ad whose unit id is the given id with the publisher prefix. The
        // earlier ad of the same kind is destroyed, so the first banner and the first interstitial
        // end destroyed and the later ones do not, giving true, false, true, false.
        Assert.Equal(new[] { "banner", "banner2", "inter", "inter2" }.Select(id => "ca-app-pub-0000000000000000/" + id), MobileAds.loads.Select(a => a.adUnitId));
        Assert.Equal(new[] { true, false, true, false }, MobileAds.loads.Select(a => a.destroyed));
        var request = MobileAds.loads[0].request;
        Assert.True(request.TagForChildDirectedTreatment);
        Assert.Equal("PG", request.Extras["max_ad_content_rating"]);
        // Nothing is served in this test, and each of the four loads is expected to raise
        // AdFailedToDisplay once.
        Assert.Equal(4, failures);

        // On a model that cannot play ads, the video request loads nothing but still reports a
        // failure, taking the count from 4 to 5.
        SystemInfo.deviceModel = "Kindle";
        manager.RequestRewardBasedVideo("video", "ios");
        Assert.Equal(4, MobileAds.loads.Count);
        Assert.Equal(5, failures);
    }

    [Fact]
    public void AServedAdShowsWhenLoadedOrWaitsForShow()
    {
        var manager = Manager();
        Reward rewarded = null;
        GoogleMobileAdsManager.RewardedAdCompletedWithObject += r => rewarded = r;
        // The served reward of 5 Coins is what the rewarded video later passes to
        // RewardedAdCompletedWithObject.
        MobileAds.Serve("Coins", 5);

        manager.RequestInterstitial("inter", "ios");
        // The interstitial stays unloaded even though a reward was served.
        Assert.False(MobileAds.loads[0].IsLoaded());

        // With autoShowWhenLoaded off, the loaded video waits, and the reward arrives only after
        // ShowRewardBasedVideo.
        manager.autoShowWhenLoaded = false;
        manager.RequestRewardBasedVideo("video", "ios");
        Assert.True(RewardBasedVideoAd.Instance.IsLoaded());
        Assert.Null(rewarded);
        manager.ShowRewardBasedVideo();
        Assert.Equal(5, rewarded.Amount);
        manager.RequestBanner("banner", "ios");
        manager.ShowBanner();
        // ShowBanner does not make the unfilled banner loaded.
        Assert.False(MobileAds.loads.Last().IsLoaded());
    }

    [Fact]
    public void AnOpenAdMutesPausesAndStopsTheAudioOnceUntilItCloses()
    {
        var manager = Manager();
        MasterAudio.PlaySound("music");
        // Three different open handlers fire, and one frame later the audio is muted, paused and
        // stopped.
        manager.HandleAdOpened(null, null);
        manager.HandleRewardBasedVideoOpened(null, null);
        Frame();
        Assert.True(MasterAudio.muted && MasterAudio.paused);
        Assert.Empty(MasterAudio.playing);

        // A sound started while an ad is already open keeps playing, so the stop happens once per
        // open period and not once per open call.
        MasterAudio.PlaySound("music");
        manager.HandleInterstitialOpened(null, null);
        Frame();
        Assert.Single(MasterAudio.playing);

        // Closing the interstitial alone restores the sound, even though three opens were
        // reported.
        manager.HandleInterstitialClosed(null, null);
        Frame();
        Assert.False(MasterAudio.muted || MasterAudio.paused);
    }

    [Theory]
    [InlineData("vr UNLOCKED", true, false)]
    [InlineData("Bonus Chapter Unlocked", false, true)]
    [InlineData(null, false, false)]
    public void RewardsUnlockWhatTheyNameAndAreAlwaysPassedOn(string type, bool vr, bool bonus)
    {
        var manager = Manager();
        var level = Make<LevelLogic>();
        level.offersDialog = new GameObject("Offers");
        level.vrOptions = new GameObject("VR options");
        level.vrOptions.SetActive(false);
        var passedOn = 0;
        GoogleMobileAdsManager.RewardedAdCompletedWithObject += r => passedOn++;

        // A null type sends a null Reward instead of one with no type.
        manager.HandleRewardBasedVideoRewarded(null, type == null ? null : new Reward { Type = type });

        // The cases show that the type match ignores case, since "vr UNLOCKED" unlocks VR. Either
        // unlock closes the offers dialog, only the VR unlock shows vrOptions, and a null reward
        // unlocks nothing but is still passed on.
        Assert.Equal(1, passedOn);
        Assert.Equal(vr, GoogleMobileAdsManager.HasWatchedVRMovie);
        Assert.Equal(bonus, GoogleMobileAdsManager.HasWatchedBonusChapterMovie);
        Assert.Equal(vr, level.vrOptions.activeSelf);
        Assert.Equal(vr || bonus, !level.offersDialog.activeSelf);
    }

    [Fact]
    public void TheOffersDialogShowsOneTabAtATime()
    {
        var dialog = Make<OffersDialog>();
        dialog.offerTabs = new[] { new GameObject("a"), new GameObject("b") };
        Frame();
        // On its first frame the dialog shows only tab 0. ButtonOffer(i) shows tab i alone, and 2,
        // past the end of two tabs, hides every tab.
        Assert.Equal(new[] { true, false }, dialog.offerTabs.Select(t => t.activeSelf));
        dialog.ButtonOffer(1);
        Assert.Equal(new[] { false, true }, dialog.offerTabs.Select(t => t.activeSelf));
        dialog.ButtonOffer(2);
        Assert.Equal(new[] { false, false }, dialog.offerTabs.Select(t => t.activeSelf));
    }

    [Fact]
    public void TheReverseControlsToggleStartsFromLevelLogicAndForwardsChanges()
    {
        var level = Make<LevelLogic>();
        level.reverseControls = true;
        var toggle = Make<Toggle>();
        toggle.gameObject.AddComponent<ToggleReverseControls>();
        // On its first frame ToggleReverseControls copies LevelLogic's reverseControls into the
        // toggle, then writes every change back. This relies on isOn raising onValueChanged, which
        // the stub does only when the value actually changes.
        Frame();
        Assert.True(toggle.isOn);
        toggle.isOn = false;
        Assert.False(level.reverseControls);
        toggle.isOn = true;
        Assert.True(level.reverseControls);
    }
}
