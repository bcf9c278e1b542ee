/*
 * Wraps the mobile ads SDK behind one lazily created instance. The reward video goes through the
 * SDK's shared RewardBasedVideoAd with a fixed unit id: it is loaded on request and shown only if
 * loaded. Each interstitial request builds and loads a new InterstitialAd under its own unit id.
 */
using GoogleMobileAds.Api;

namespace AssemblyCSharp
{
    /// <summary>
    /// Requests and shows the reward video, and requests interstitials.
    /// </summary>
    public class GoogleMobileAdsManager
    {
        private const string REWARD_VIDEO_AD_UNIT_ID = "reward-video";
        private const string INTERSTITIAL_AD_UNIT_ID = "interstitial";

        private static GoogleMobileAdsManager _instance;
        private InterstitialAd interstitial;

        public static GoogleMobileAdsManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new GoogleMobileAdsManager();
                }
                return _instance;
            }
        }

        public void RequestRewardBasedVideo()
        {
            // Each call builds a fresh empty ad request and loads it into the SDK's shared reward
            // video.
            RewardBasedVideoAd.Instance.LoadAd(new AdRequest.Builder().Build(), REWARD_VIDEO_AD_UNIT_ID);
        }

        /// <summary>
        /// Shows the reward video only once one has loaded.
        /// </summary>
        public void ShowRewardBasedVideo()
        {
            if (RewardBasedVideoAd.Instance.IsLoaded())
            {
                RewardBasedVideoAd.Instance.Show();
            }
        }

        public void RequestInterstitial()
        {
            // Each call replaces the held interstitial with a new one, so only the latest request
            // is referenced here.
            interstitial = new InterstitialAd(INTERSTITIAL_AD_UNIT_ID);
            interstitial.LoadAd(new AdRequest.Builder().Build());
        }
    }
}
