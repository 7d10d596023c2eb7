/*
 * Contract for an ad provider covering banner, interstitial and rewarded video formats. Each
 * format has an enable property and its own ready and show calls, and banners can also report
 * their height and be hidden. Changes come back through events: a banner click carries a string,
 * the interstitial and rewarded formats report AdState values, and Initialized fires with no data.
 */
using System;
using UnityEngine;

namespace CalroRex.Ads
{
    public enum EasyBannerPosition
    {
        top,
        bottom
    }

    public enum AdState
    {
        showing,
        shown,
        cached,
        clicked,
        completed,
        closed,
    }

    /// <summary>
    /// Interstitial and rewarded state events share this signature, which carries only the new
    /// state.
    /// </summary>
    public delegate void AdStateEventHandler(AdState state);

    public interface IEasyAdsProvider
    {
        event Action<string> BannerClick;

        event AdStateEventHandler InterstitialStateChanged;

        event AdStateEventHandler RewardedStateChanged;

        event Action Initialized;

        bool IsBannerEnable { get; set; }
        bool IsInterstitialEnable { get; set; }
        bool IsRewardedEnable { get; set; }

        void InitModule();

        int GetBannerHeight();

        void ShowBanner(EasyBannerPosition position);

        void HideBanner();

        bool IsInterstitialReady();

        bool ShowInterstitial(string placement);

        /// <summary>
        /// Caching takes no placement, while readiness and showing for rewarded video are asked per
        /// placement.
        /// </summary>
        void CacheRewarded();

        bool IsRewardedReady(string placement);

        bool ShowRewardedVideo(string placement);
    }
}
