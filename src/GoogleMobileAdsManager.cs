/*
 * Loads banner, interstitial and rewarded video ads through the Google Mobile Ads plugin as a
 * persistent singleton and, by default, shows each one as soon as it loads. Ad callbacks only set
 * the shouldPause or shouldUnpause flags, and Update acts on them in a later frame, muting and
 * pausing all MasterAudio sound when an ad opens and restoring it when the ad closes or fails.
 * When ads cannot play or fail to load, AdFailedToDisplay fires and the restore path runs instead.
 * Rewarded completions set static unlock flags, update LevelLogic's offers and are forwarded to
 * RewardedAdCompletedWithObject listeners.
 */
using GoogleMobileAds.Api;
using UnityEngine;
using System;

public class GoogleMobileAdsManager : MonoBehaviour
{

    private BannerView bannerView;
    private InterstitialAd interstitial;
    private RewardBasedVideoAd rewardBasedVideo;
    /// <summary>
    /// Static, so they are readable without the instance; only a matching rewarded video sets them,
    /// and nothing here resets them.
    /// </summary>
    public static bool HasWatchedVRMovie = false;
    public static bool HasWatchedBonusChapterMovie = false;
    /// <summary>
    /// Both flags can be set between frames; Update handles the pause first and the unpause second,
    /// so audio ends up unpaused.
    /// </summary>
    private bool shouldPause = false;
    private bool shouldUnpause = false;
    /// <summary>
    /// Guards MutePauseStop and UnmuteUnpause, so repeated calls do nothing until the opposite call
    /// runs.
    /// </summary>
    private bool isPaused = false;
    public static event Action AdFailedToDisplay;
    public static event Action<Reward> RewardedAdCompletedWithObject;
    /// <summary>
    /// When true, each load-complete handler shows its ad at once; when false, callers must call
    /// the matching Show method themselves.
    /// </summary>
    public bool autoShowWhenLoaded = true;
 

    public static GoogleMobileAdsManager Instance { get; private set; }


    /// <summary>
    /// Evaluated on every access; it returns false when the device model name contains the excluded
    /// string or system memory is under 600 MB, so a 512 MB device gets no ads.
    /// </summary>
    public static bool CanPlayAds {
        get {
            bool isKindleFire = SystemInfo.deviceModel.Contains("Kindle");
            bool isLowMemory = SystemInfo.systemMemorySize < 600;
            return !isKindleFire && !isLowMemory;
        }
    }

    public void Awake()
    {
        // Any later copy destroys its own GameObject, so Instance and the rewarded video
        // subscriptions stay with the first one.
        if (Instance != null)
        {
            GameObject.Destroy(gameObject);
        }
        else
        {
            Instance = this;
            // Initialize adds handlers to the shared rewarded video object; running it again would
            // add them a second time, so it runs only here.
            Initialize();
            DontDestroyOnLoad(gameObject);
        }
    }

    /// <summary>
    /// Applies the audio changes that ad callbacks requested; each flag is cleared before acting,
    /// so a request runs only once.
    /// </summary>
    private void Update()
    {
        if (shouldPause)
        {
            shouldPause = false;
            MutePauseStop();
        }
        if (shouldUnpause)
        {
            shouldUnpause = false;
            UnmuteUnpause();
        }
    }

    private void Initialize()
    {
        string appId = "ca-app-pub-0000000000000000~0000000000";
        MobileAds.SetiOSAppPauseOnBackground(true);
        MobileAds.Initialize(appId);

        // The rewarded video object is a shared SDK instance, so its handlers are attached once
        // here rather than per request, as banners and interstitials are.
        rewardBasedVideo = RewardBasedVideoAd.Instance;
        rewardBasedVideo.OnAdLoaded += HandleRewardBasedVideoLoaded;
        rewardBasedVideo.OnAdFailedToLoad += HandleRewardBasedVideoFailedToLoad;
        rewardBasedVideo.OnAdOpening += HandleRewardBasedVideoOpened;
        rewardBasedVideo.OnAdStarted += HandleRewardBasedVideoStarted;
        rewardBasedVideo.OnAdRewarded += HandleRewardBasedVideoRewarded;
        rewardBasedVideo.OnAdClosed += HandleRewardBasedVideoClosed;
        rewardBasedVideo.OnAdLeavingApplication += HandleRewardBasedVideoLeftApplication;
    }

    /// <summary>
    /// Every request is built the same way: the listed test devices receive test ads, and the
    /// request is tagged child-directed with a PG content ceiling.
    /// </summary>
    private AdRequest CreateAdRequest()
    {
        AdRequest.Builder builder = new AdRequest.Builder();
        return builder.AddTestDevice(AdRequest.TestDeviceSimulator)
                .AddTestDevice("8469BA9D96BBA6D2C4F8BB8B6832D772")
                .AddTestDevice("60DA3158AB6233FCE366A836C19E5EB1")
                .AddTestDevice("9CDE487277ED45B2F1712F8F2F5CF3F2")
                .TagForChildDirectedTreatment(true)
                .AddExtra("max_ad_content_rating", "PG")
                .AddExtra("is_designed_for_families", "true")
                .Build();
    }

    public void RequestBanner(string androidId, string iosId)
    {
        // Without ad support the failure event fires and an unpause is queued, which has the same
        // effect as a load failure.
        if (!CanPlayAds)
        {
            if (AdFailedToDisplay != null)
            {
                AdFailedToDisplay();
            }
            shouldUnpause = true;
            return;
        }
        // The caller's androidId is appended to the fixed publisher prefix to form the ad unit id.
        string androidUnitId = "ca-app-pub-0000000000000000/" + androidId;
        // The previous banner is destroyed before it is replaced, so no more than one banner view
        // is held at a time.
        if (bannerView != null)
        {
            bannerView.Destroy();
        }

        bannerView = new BannerView(androidUnitId, AdSize.SmartBanner, AdPosition.Top);
        bannerView.OnAdLoaded += HandleAdLoaded;
        bannerView.OnAdFailedToLoad += HandleAdFailedToLoad;
        bannerView.OnAdOpening += HandleAdOpened;
        bannerView.OnAdClosed += HandleAdClosed;
        bannerView.OnAdLeavingApplication += HandleAdLeftApplication;

        bannerView.LoadAd(CreateAdRequest());
    }

    public void RequestInterstitial(string androidId, string iosId)
    {
        if (!CanPlayAds)
        {
            if (AdFailedToDisplay != null)
            {
                AdFailedToDisplay();
            }
            shouldUnpause = true;
            return;
        }
        string androidUnitId = "ca-app-pub-0000000000000000/" + androidId;

        // Same replace-and-resubscribe pattern as the banner, so no more than one interstitial is
        // held.
        if (interstitial != null)
        {
            interstitial.Destroy();
        }

        interstitial = new InterstitialAd(androidUnitId);
        interstitial.OnAdLoaded += HandleInterstitialLoaded;
        interstitial.OnAdFailedToLoad += HandleInterstitialFailedToLoad;
        interstitial.OnAdOpening += HandleInterstitialOpened;
        interstitial.OnAdClosed += HandleInterstitialClosed;
        interstitial.OnAdLeavingApplication += HandleInterstitialLeftApplication;

        interstitial.LoadAd(CreateAdRequest());
    }

    public void RequestRewardBasedVideo(string androidId, string iosId)
    {
        if (!CanPlayAds)
        {
            if (AdFailedToDisplay != null)
            {
                AdFailedToDisplay();
            }
            shouldUnpause = true;
            return;
        }
        string androidUnitId = "ca-app-pub-0000000000000000/" + androidId;
        // Nothing is destroyed here; loading reuses the shared instance whose handlers Initialize
        // attached.
        rewardBasedVideo.LoadAd(CreateAdRequest(), androidUnitId);
    }

    public void ShowBanner()
    {
        // bannerView is null until RequestBanner has run with ads available, so calling this
        // earlier throws.
        bannerView.Show();
    }

    public void ShowInterstitial()
    {
        // Does nothing while the interstitial is still loading, but the interstitial itself must
        // already exist from RequestInterstitial.
        if (interstitial.IsLoaded())
        {
            interstitial.Show();
        }
    }

    public void ShowRewardBasedVideo()
    {
        if (rewardBasedVideo.IsLoaded())
        {
			rewardBasedVideo.Show();
        }
    }

    /// <summary>
    /// Mutes, pauses and then stops all MasterAudio sound, and isPaused keeps a second call from
    /// repeating this.
    /// </summary>
    public void MutePauseStop()
    {
        if (!isPaused)
        {
            DarkTonic.MasterAudio.MasterAudio.MuteEverything();
            DarkTonic.MasterAudio.MasterAudio.PauseEverything();
            DarkTonic.MasterAudio.MasterAudio.StopEverything();
            isPaused = true;
        }
    }

    public void UnmuteUnpause()
    {
        // Only undoes the mute and pause; nothing here restarts the sounds that MutePauseStop
        // stopped.
        if (isPaused)
        {
            DarkTonic.MasterAudio.MasterAudio.UnmuteEverything();
            DarkTonic.MasterAudio.MasterAudio.UnpauseEverything();
            isPaused = false;
        }
    }


    // Handle banner events
    public void HandleAdLoaded(object sender, EventArgs args)
    {
        if (autoShowWhenLoaded)
        {
            ShowBanner();
        }
    }

    public void HandleAdFailedToLoad(object sender, AdFailedToLoadEventArgs args)
    {
        if (AdFailedToDisplay != null)
        {
            AdFailedToDisplay();
        }
        // Queuing an unpause does nothing unless audio was paused, so it is harmless when no ad
        // ever opened.
        shouldUnpause = true;
    }

    public void HandleAdOpened(object sender, EventArgs args)
    {
        // Only sets the flag; Update performs the pause on its next run.
        shouldPause = true;
    }

    public void HandleAdClosed(object sender, EventArgs args)
    {
        shouldUnpause = true;
    }

    public void HandleAdLeftApplication(object sender, EventArgs args)
    {
    }

    // Handle interstitial events
    public void HandleInterstitialLoaded(object sender, EventArgs args)
    {
        if (autoShowWhenLoaded)
        {
            ShowInterstitial();
        }
    }

    public void HandleInterstitialFailedToLoad(object sender, AdFailedToLoadEventArgs args)
    {
        if (AdFailedToDisplay != null)
        {
            AdFailedToDisplay();
        }
        shouldUnpause = true;
    }

    public void HandleInterstitialOpened(object sender, EventArgs args)
    {
        shouldPause = true;
    }

    public void HandleInterstitialClosed(object sender, EventArgs args)
    {
        shouldUnpause = true;
    }

    public void HandleInterstitialLeftApplication(object sender, EventArgs args)
    {
    }

    public void HandleRewardBasedVideoLoaded(object sender, EventArgs args)
    {
        if (autoShowWhenLoaded)
        {
            ShowRewardBasedVideo();
        }
    }

    public void HandleRewardBasedVideoFailedToLoad(object sender, AdFailedToLoadEventArgs args)
    {
        if (AdFailedToDisplay != null)
        {
            AdFailedToDisplay();
        }
        shouldUnpause = true;
    }

    public void HandleRewardBasedVideoOpened(object sender, EventArgs args)
    {
        shouldPause = true;
    }

    public void HandleRewardBasedVideoStarted(object sender, EventArgs args)
    {
    }

    public void HandleRewardBasedVideoClosed(object sender, EventArgs args)
    {
        shouldUnpause = true;
    }

    public void HandleRewardBasedVideoRewarded(object sender, Reward args)
    {
        // The reward type is compared case-insensitively against two fixed names, and any other
        // type reaches only the RewardedAdCompletedWithObject listeners.
        if (args != null)
        {
            string type = args.Type;
            //I can switch on a type here.

            if (String.Compare(type, "VR Unlocked", StringComparison.OrdinalIgnoreCase) == 0)
            {
                HasWatchedVRMovie = true;
                // LevelLogic.instance must exist whenever a matching reward arrives.
                LevelLogic.instance.HideOffers();
                LevelLogic.instance.ShowVROptions();
            }
            else if (String.Compare(type, "Bonus Chapter Unlocked", StringComparison.OrdinalIgnoreCase) == 0)
            {
                HasWatchedBonusChapterMovie = true;
                LevelLogic.instance.HideOffers();
            }
        }
        // Listeners are called even when args is null, so they must handle a null reward.
        if (RewardedAdCompletedWithObject != null)
        {
            RewardedAdCompletedWithObject.Invoke(args);
        }
    }

    public void HandleRewardBasedVideoLeftApplication(object sender, EventArgs args)
    {
    }

    public void RegisterLevel(int level)
    {
    }

}
