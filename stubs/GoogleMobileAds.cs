// Stand-in for the Google Mobile Ads plug-in (GoogleMobileAds.Api). There is no ad network here:
// every load fails with no fill, unless a test's own call to MobileAds.Serve makes it serve.
using System;
using System.Collections.Generic;

namespace GoogleMobileAds.Api
{
    public static class MobileAds
    {
        static Reward served;

        // Every ad that was asked to load, in order.
        public static readonly List<AdBase> loads = new List<AdBase>();

        public static string appId { get; private set; }

        public static void Initialize(string appId) { MobileAds.appId = appId; }

        // Only an iOS build pauses on background; this is an Android stand-in.
        public static void SetiOSAppPauseOnBackground(bool pause) { }

        // From now on loads are filled, and a rewarded video grants this reward.
        public static void Serve(string rewardType, double rewardAmount) { served = new Reward { Type = rewardType, Amount = rewardAmount }; }

        internal static Reward fill { get { return served; } }

        internal static void Reset()
        {
            served = null;
            appId = null;
            loads.Clear();
            RewardBasedVideoAd.Instance = new RewardBasedVideoAd();
        }
    }

    public class AdRequest
    {
        public const string TestDeviceSimulator = "SIMULATOR";

        public readonly List<string> TestDevices = new List<string>();
        public readonly Dictionary<string, string> Extras = new Dictionary<string, string>();
        public bool? TagForChildDirectedTreatment { get; private set; }

        public class Builder
        {
            readonly AdRequest request = new AdRequest();

            public Builder AddTestDevice(string deviceId) { request.TestDevices.Add(deviceId); return this; }
            public Builder TagForChildDirectedTreatment(bool tag) { request.TagForChildDirectedTreatment = tag; return this; }
            public Builder AddExtra(string key, string value) { request.Extras[key] = value; return this; }
            public AdRequest Build() { return request; }
        }
    }

    public class AdSize
    {
        public static readonly AdSize SmartBanner = new AdSize();
    }

    public enum AdPosition
    {
        Top,
        Bottom
    }

    public class AdFailedToLoadEventArgs : EventArgs
    {
        public string Message { get; set; }
    }

    public class Reward : EventArgs
    {
        public string Type { get; set; }
        public double Amount { get; set; }
    }

    // What the stand-in's ad kinds share: loading from the network, showing and destroying.
    public class AdBase
    {
        bool loaded;

        public string adUnitId { get; protected set; }
        public AdRequest request { get; private set; }
        public bool destroyed { get; private set; }

        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<EventArgs> OnAdOpening;
        public event EventHandler<EventArgs> OnAdClosed;
        public event EventHandler<EventArgs> OnAdLeavingApplication;

        /// <summary>
        /// Here the load finishes inside this call and raises OnAdLoaded or OnAdFailedToLoad at
        /// once, whereas the plug-in loads over the network and raises them later.
        /// </summary>
        public void LoadAd(AdRequest request)
        {
            this.request = request;
            MobileAds.loads.Add(this);
            loaded = MobileAds.fill != null;
            if (!loaded && OnAdFailedToLoad != null)
                OnAdFailedToLoad(this, new AdFailedToLoadEventArgs { Message = "No fill" });
            if (loaded && OnAdLoaded != null)
                OnAdLoaded(this, EventArgs.Empty);
        }

        public bool IsLoaded() { return loaded; }

        // Showing uses the ad up: it opens, plays and closes.
        public void Show()
        {
            // Opening, playing, rewarding and closing all run within this one call here, whereas
            // the plug-in shows the ad over later frames.
            if (!loaded)
                return;
            loaded = false;
            if (OnAdOpening != null)
                OnAdOpening(this, EventArgs.Empty);
            Played();
            if (OnAdClosed != null)
                OnAdClosed(this, EventArgs.Empty);
        }

        protected virtual void Played() { }

        public void Destroy()
        {
            destroyed = true;
            loaded = false;
        }
    }

    public class BannerView : AdBase
    {
        /// <summary>
        /// The size and position are ignored in this stub; the plug-in places and sizes the banner
        /// by them.
        /// </summary>
        public BannerView(string adUnitId, AdSize adSize, AdPosition position) { this.adUnitId = adUnitId; }
    }

    public class InterstitialAd : AdBase
    {
        public InterstitialAd(string adUnitId) { this.adUnitId = adUnitId; }
    }

    public class RewardBasedVideoAd : AdBase
    {
        public static RewardBasedVideoAd Instance { get; internal set; } = new RewardBasedVideoAd();

        public event EventHandler<EventArgs> OnAdStarted;
        public event EventHandler<Reward> OnAdRewarded;

        public void LoadAd(AdRequest request, string adUnitId)
        {
            this.adUnitId = adUnitId;
            LoadAd(request);
        }

        protected override void Played()
        {
            if (OnAdStarted != null)
                OnAdStarted(this, EventArgs.Empty);
            if (OnAdRewarded != null)
                OnAdRewarded(this, MobileAds.fill);
        }
    }
}
