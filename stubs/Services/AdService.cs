// Stand-in for the ad network SDK (AdMob) behind PluginMgr: a requested ad is ready; showing a rewarded ad
// reports rewarded, then closed, on the next frame; an interstitial reports closed.
using System;
using UnityEngine;

namespace Services
{
    public static class AdService
    {
        public static event Action Rewarded;
        public static event Action Closed;
        static bool _rewardedReady;
        static bool _interstitialReady;

        public static void RequestRewarded() { _rewardedReady = true; }
        public static void RequestInterstitial() { _interstitialReady = true; }
        public static bool IsRewardedReady() { return _rewardedReady; }
        public static bool IsInterstitialReady() { return _interstitialReady; }

        public static bool ShowRewarded()
        {
            if (!_rewardedReady)
                return false;
            _rewardedReady = false;
            Later(true);
            return true;
        }

        public static bool ShowInterstitial()
        {
            if (!_interstitialReady)
                return false;
            _interstitialReady = false;
            Later(false);
            return true;
        }

        static void Later(bool rewarded)
        {
            GameObject g = new GameObject("AdService");
            UnityEngine.Object.DontDestroyOnLoad(g);
            g.AddComponent<AdShow>()._rewarded = rewarded;
        }

        internal static void Report(bool rewarded)
        {
            if (rewarded)
                Rewarded?.Invoke();
            Closed?.Invoke();
        }
    }

    // the ad on screen: it ends on the frame after it was shown
    public class AdShow : MonoBehaviour
    {
        internal bool _rewarded;

        void Update()
        {
            Destroy(gameObject);
            AdService.Report(_rewarded);
        }
    }
}
