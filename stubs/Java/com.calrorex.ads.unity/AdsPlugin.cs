// Stand-in for the studio's Java ads plugin com.calrorex.ads.unity.AdsPlugin, which
// EasyAdsProviderAndroid calls (Android does not run here): it asks the ad network stand-in
// (Services.AdNetwork) for banners, interstitials and rewarded videos, and reports start-up to
// Unity on a later frame.
using Services;
using UnityEngine;

namespace com.calrorex.ads.unity
{
    public class AdsPlugin
    {
        const int BANNER_HEIGHT_DP = 50;

        public static void EasyAdsInit(string unityObject) => JavaMainThread.Post(unityObject, "EAInitialized", "");

        public static int EasyAdsGetBannerHeight() => Mathf.RoundToInt(BANNER_HEIGHT_DP * Screen.dpi / 160f);

        public static void EasyAdsShowBanner(string position) => AdNetwork.Show("banner", position);

        // No banner is ever filled, so there is none to hide.
        public static void EasyAdsHideBanner()
        {
        }

        public static bool EasyAdsIsInterstitialReady() => AdNetwork.IsReady("interstitial");

        public static bool EasyAdsShowInterstitial(string placement) => AdNetwork.Show("interstitial", placement);

        public static void EasyAdsCacheRewarded() => AdNetwork.Request("rewarded", null);

        public static bool EasyAdsIsRewardedReady(string placement) => AdNetwork.IsReady("rewarded");

        public static bool EasyAdsShowRewarded(string placement) => AdNetwork.Show("rewarded", placement);
    }
}
