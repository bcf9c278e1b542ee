// Plain stand-in for the mobile ad service: no ad is fetched or shown. Loading marks an ad loaded,
// Show logs it and unloads it.
using UnityEngine;

namespace GoogleMobileAds.Api
{
    public class AdRequest
    {
        public class Builder
        {
            public AdRequest Build()
            {
                return new AdRequest();
            }
        }
    }

    /// <summary>
    /// The plugin loads ads asynchronously, can fail, and raises events such as OnAdLoaded and
    /// OnAdRewarded. This stub has no events and never fails or grants a reward.
    /// </summary>
    public class RewardBasedVideoAd
    {
        private static RewardBasedVideoAd instance = new RewardBasedVideoAd();
        private bool loaded;

        public static RewardBasedVideoAd Instance
        {
            get { return instance; }
        }

        public void LoadAd(AdRequest request, string adUnitId)
        {
            Debug.Log("RewardBasedVideoAd loaded: " + adUnitId);
            loaded = true;
        }

        public bool IsLoaded()
        {
            return loaded;
        }

        public void Show()
        {
            Debug.Log("RewardBasedVideoAd shown");
            loaded = false;
        }
    }

    public class InterstitialAd
    {
        private string adUnitId;
        private bool loaded;

        public InterstitialAd(string adUnitId)
        {
            this.adUnitId = adUnitId;
        }

        public void LoadAd(AdRequest request)
        {
            Debug.Log("InterstitialAd loaded: " + adUnitId);
            loaded = true;
        }

        public bool IsLoaded()
        {
            return loaded;
        }
    }
}
