// Stand-in for the mobile ads SDK (GoogleMobileAds.Api): it serves no real ad. A load with an empty ad unit id
// fails with a message, any other load succeeds; Show of a loaded ad plays it through at once, as if watched and closed.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GoogleMobileAds.Api
{
    public static class MobileAds
    {
        public static void Initialize(string appId) => Console.WriteLine("[ads] SDK started for app " + appId);
    }

    public class AdRequest
    {
        public readonly Dictionary<string, string> extras = new Dictionary<string, string>();

        public class Builder
        {
            readonly AdRequest request = new AdRequest();

            public Builder AddExtra(string key, string value)
            {
                request.extras[key] = value;
                return this;
            }

            public AdRequest Build() => request;
        }
    }

    public class AdSize
    {
        public static readonly AdSize Banner = new AdSize();
    }

    public enum AdPosition { Bottom }

    public class AdFailedToLoadEventArgs : EventArgs
    {
        public string Message { get; set; }
    }

    public class Reward : EventArgs
    {
        public string Type { get; set; }
        public double Amount { get; set; }
    }

    /// <summary>What the three formats share: the load, its events and the show.</summary>
    public abstract class Ad
    {
        public event EventHandler<EventArgs> OnAdLoaded, OnAdOpening, OnAdClosed, OnAdLeavingApplication;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        readonly string format;
        protected string adUnitId;
        bool loaded;

        protected Ad(string format, string adUnitId)
        {
            this.format = format;
            this.adUnitId = adUnitId;
        }

        /// <summary>
        /// Unlike the real SDK, which loads over the network and raises OnAdLoaded or
        /// OnAdFailedToLoad later, this stub decides inside the call, failing only when the ad unit
        /// id is null or empty.
        /// </summary>
        protected void Load(AdRequest request)
        {
            Console.WriteLine($"[ads] {format} request for '{adUnitId}' extras {{{string.Join(", ", request.extras.Select(e => e.Key + "=" + e.Value))}}}");
            loaded = !string.IsNullOrEmpty(adUnitId);
            if (loaded)
                OnAdLoaded?.Invoke(this, EventArgs.Empty);
            else
                OnAdFailedToLoad?.Invoke(this, new AdFailedToLoadEventArgs { Message = "no ad unit id" });
        }

        public bool IsLoaded() => loaded;

        /// <summary>
        /// In the real SDK, a full-screen ad's opening, reward and closing events come as the user
        /// watches it; here they all fire before Show returns.
        /// </summary>
        public virtual void Show()
        {
            if (!loaded)
                return;
            loaded = false;
            Console.WriteLine($"[ads] {format} shown");
            OnAdOpening?.Invoke(this, EventArgs.Empty);
            Watched();
            OnAdClosed?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void Watched() { }

        public void Destroy()
        {
            loaded = false;
            Console.WriteLine($"[ads] {format} destroyed");
        }
    }

    public class BannerView : Ad
    {
        public BannerView(string adUnitId, AdSize size, AdPosition position) : base("banner", adUnitId) { }

        public void LoadAd(AdRequest request) => Load(request);

        /// <summary>A banner stays on screen until it is destroyed.</summary>
        public override void Show() => Console.WriteLine("[ads] banner shown");
    }

    public class InterstitialAd : Ad
    {
        public InterstitialAd(string adUnitId) : base("interstitial", adUnitId) { }

        public void LoadAd(AdRequest request) => Load(request);
    }

    public class RewardBasedVideoAd : Ad
    {
        static RewardBasedVideoAd instance;

        RewardBasedVideoAd() : base("rewarded video", null) { }

        public static RewardBasedVideoAd Instance => instance ??= new RewardBasedVideoAd();

        /// <summary>Drops the shared video and its handlers, for a fresh launch in the tests.</summary>
        public static void Reset() => instance = null;

        public event EventHandler<EventArgs> OnAdStarted;
        public event EventHandler<Reward> OnAdRewarded;

        public void LoadAd(AdRequest request, string adUnitId)
        {
            this.adUnitId = adUnitId;
            Load(request);
        }

        protected override void Watched()
        {
            OnAdStarted?.Invoke(this, EventArgs.Empty);
            // The reward type and amount are fixed here; in the real SDK they come from the ad
            // unit's settings.
            OnAdRewarded?.Invoke(this, new Reward { Type = "revive", Amount = 1 });
        }
    }
}
