/*
 * Forwards each ad request to static methods of a Java plugin class and returns the plugin's
 * answers. InitModule must run first, because it creates the class handle that every other method
 * calls through. It also passes this object's name, so the plugin can send its replies back here
 * by name. The only reply handled here is EAInitialized, which raises Initialized.
 */
using System;
using UnityEngine;

namespace CalroRex.Ads
{
    /// <summary>
    /// Android interface to the native ads plugin; its replies arrive by UnitySendMessage to this
    /// object.
    /// </summary>
    public class EasyAdsProviderAndroid : MonoBehaviour, IEasyAdsProvider
    {
        public event Action<string> BannerClick;
        public event AdStateEventHandler InterstitialStateChanged;
        public event AdStateEventHandler RewardedStateChanged;
        public event Action Initialized;

        public bool IsBannerEnable { get; set; } = true;
        public bool IsInterstitialEnable { get; set; } = true;
        public bool IsRewardedEnable { get; set; } = true;

        private AndroidJavaClass _native;

        public void InitModule()
        {
            _native = new AndroidJavaClass("com.calrorex.ads.unity.AdsPlugin");
            // The plugin addresses its UnitySendMessage replies to the GameObject's name, so the
            // object must keep this name for the replies to reach it.
            _native.CallStatic("EasyAdsInit", name);
        }

        public int GetBannerHeight()
        {
            return _native.CallStatic<int>("EasyAdsGetBannerHeight");
        }

        public void ShowBanner(EasyBannerPosition position)
        {
            // The position is sent as the text of its enum member name, produced by ToString.
            _native.CallStatic("EasyAdsShowBanner", position.ToString());
        }

        public void HideBanner()
        {
            _native.CallStatic("EasyAdsHideBanner");
        }

        public bool IsInterstitialReady()
        {
            return _native.CallStatic<bool>("EasyAdsIsInterstitialReady");
        }

        public bool ShowInterstitial(string placement)
        {
            return _native.CallStatic<bool>("EasyAdsShowInterstitial", placement);
        }

        public void CacheRewarded()
        {
            _native.CallStatic("EasyAdsCacheRewarded");
        }

        public bool IsRewardedReady(string placement)
        {
            return _native.CallStatic<bool>("EasyAdsIsRewardedReady", placement);
        }

        public bool ShowRewardedVideo(string placement)
        {
            return _native.CallStatic<bool>("EasyAdsShowRewarded", placement);
        }

        #region native callbacks

        /// <summary>
        /// The plugin calls this by name, not any C# caller. UnitySendMessage requires the string
        /// argument, but its content is ignored here.
        /// </summary>
        private void EAInitialized(string message)
        {
            if (Initialized != null)
            {
                Initialized();
            }
        }

        #endregion
    }
}
