/*
 * Wraps an ads provider so that each ad kind (banner, interstitial, rewarded) is shown only while
 * the provider's enable flag for that kind is on. The constructor subscribes to the provider's
 * Initialized and RewardedStateChanged events and re-raises them as its own. SetAllAdsEnable sets
 * all three flags together, and the show, cache and ready calls check the matching flag before
 * reaching the provider.
 */
using System;

namespace CalroRex.Ads
{
    /// <summary>
    /// The game's ads: forwards to the provider, and shows nothing of a kind that is switched off.
    /// </summary>
    public class AdsManager
    {
        public event Action Initialized;
        public event AdStateEventHandler RewardedStateChanged;

        private readonly IEasyAdsProvider _provider;

        public AdsManager(IEasyAdsProvider provider)
        {
            if (provider == null)
            {
                throw new ArgumentNullException("provider");
            }
            _provider = provider;
            _provider.Initialized += OnInitialized;
            _provider.RewardedStateChanged += OnRewardedStateChanged;
        }

        public void InitModule()
        {
            _provider.InitModule();
        }

        /// <summary>
        /// Turning ads off also hides any banner already on screen. Turning them on shows nothing
        /// by itself; a later ShowBanner is needed.
        /// </summary>
        public void SetAllAdsEnable(bool enable)
        {
            _provider.IsBannerEnable = enable;
            _provider.IsInterstitialEnable = enable;
            _provider.IsRewardedEnable = enable;
            if (!enable)
            {
                _provider.HideBanner();
            }
        }

        /// <summary>
        /// Passed straight through, whatever the banner flag.
        /// </summary>
        public int GetBannerHeight()
        {
            return _provider.GetBannerHeight();
        }

        public void ShowBanner(EasyBannerPosition position)
        {
            if (_provider.IsBannerEnable)
            {
                _provider.ShowBanner(position);
            }
        }

        public void HideBanner()
        {
            _provider.HideBanner();
        }

        /// <summary>
        /// &amp;&amp; short-circuits, so with interstitials off the provider is never asked and the
        /// result is false. The same holds for IsRewardedReady and ShowRewardedVideo.
        /// </summary>
        public bool ShowInterstitial(string placement)
        {
            return _provider.IsInterstitialEnable && _provider.ShowInterstitial(placement);
        }

        public void CacheRewarded()
        {
            if (_provider.IsRewardedEnable)
            {
                _provider.CacheRewarded();
            }
        }

        public bool IsRewardedReady(string placement)
        {
            return _provider.IsRewardedEnable && _provider.IsRewardedReady(placement);
        }

        public bool ShowRewardedVideo(string placement)
        {
            return _provider.IsRewardedEnable && _provider.ShowRewardedVideo(placement);
        }

        private void OnInitialized()
        {
            // With no subscribers the event is null, so the check turns the re-raise into a no-op
            // instead of a NullReferenceException.
            if (Initialized != null)
            {
                Initialized();
            }
        }

        private void OnRewardedStateChanged(AdState state)
        {
            if (RewardedStateChanged != null)
            {
                RewardedStateChanged(state);
            }
        }
    }
}
