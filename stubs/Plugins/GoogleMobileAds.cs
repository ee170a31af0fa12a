/*
 * Stand-in for the Google Mobile Ads (AdMob) Unity plugin, legacy rewarded-video API (GoogleMobileAds.Api).
 * AdErrorEventArgs, AdapterStatus and AdFailedToLoadEventArgs are the game's own copies in src/. A rewarded
 * video loads once the SDK is initialized; showing it rewards the player and closes it.
 */
using System;

namespace GoogleMobileAds.Api
{
    public enum AdapterState { NotReady, Ready }

    public static class MobileAds
    {
        internal static bool Initialized;

        public static void Initialize(string appId)
        {
            Initialized = true;
            UnityEngine.Debug.Log("[AdMob] initialized, app id " + appId);
        }
    }

    public class AdRequest
    {
        AdRequest()
        {
        }

        public class Builder
        {
            public AdRequest Build()
            {
                return new AdRequest();
            }
        }
    }

    public class Reward : EventArgs
    {
    }

    public class RewardBasedVideoAd
    {
        static readonly RewardBasedVideoAd instance = new RewardBasedVideoAd();

        bool loaded;

        public event EventHandler<Reward> OnAdRewarded;
        public event EventHandler<EventArgs> OnAdClosed;

        public static RewardBasedVideoAd Instance
        {
            get { return instance; }
        }

        RewardBasedVideoAd()
        {
        }

        public void LoadAd(AdRequest request, string adUnitId)
        {
            loaded = MobileAds.Initialized;
        }

        public bool IsLoaded()
        {
            return loaded;
        }

        public void Show()
        {
            if (!loaded)
            {
                return;
            }
            loaded = false;
            UnityEngine.Debug.Log("[AdMob] rewarded video shown to the end");
            if (OnAdRewarded != null)
            {
                OnAdRewarded(this, new Reward());
            }
            if (OnAdClosed != null)
            {
                OnAdClosed(this, EventArgs.Empty);
            }
        }
    }
}
