/*
 * Holds the shared ad state in statics and declares the platform calls that shared, the single
 * AdsManagerAndroid, carries out. adsRemoved combines a stored flag with the subscription state.
 * Its setter pushes the change to AdsManagerSingleton.adsManager and saves it under "ads_removed".
 * updateBannerVisible gets the banner layout from the active popup if it is an IHandler, decides
 * visibility and passes the result to shared. potentialNative limits how often a native-ad event
 * is logged.
 */
using UnityEngine;

public abstract class AdsManagerOld
{
    public static readonly int PlacementRate = 1;
    public static readonly int PlacementInterstitial = 2;


    /// <summary>
    /// Only the setter writes this flag. The getter also reads true while a subscription is bought,
    /// so setting false cannot bring ads back for subscribers.
    /// </summary>
    private static bool _adsRemoved = false;

    public static bool adsRemoved {
        get { return _adsRemoved || PuzzlesAbSubscriptionManager.IsSubsBought; }
        set {
            _adsRemoved = value;
            // Needs AdsManagerSingleton to have set adsManager first.
            AdsManagerSingleton.adsManager.SetAllAdsEnable(!value);
            TALNOZOPlugin.talnozoSettingsSetBool("ads_removed", value);
        }
    }
    
    public static bool allowUpdateNative = true;
    public static float tickerNative = default ( float );
    
    /// <summary>
    /// Visibility stays false unless a popup handler is active. A handler that fills the layout and
    /// names any placement but "discover" turns it on, and shouldShow is ignored then. fromIphone
    /// replaces that result with shouldShow &amp;&amp; !adsRemoved &amp;&amp; not "discover". force
    /// is applied last, ignores adsRemoved, and overrides both. For example, placement "home" with
    /// shouldShow false and no flags still shows the banner. Without an active popup, fromIphone
    /// and force change nothing.
    /// </summary>
    public static void updateBannerVisible(bool shouldShow = true, bool fromIphone = false, bool force = false)
    {
        var anchored = AnchoredPosition.none;
        bool mrect = false;
        string eplacement = null;
        string eposition = null;

        bool shouldShowRefined = false;

        if(GSPopupManager.shared != null && GSPopupManager.shared.activeHandler != null) {
            var ihandler = GSPopupManager.shared.activeHandler as AdsManagerOld.IHandler;
            if(ihandler != null) {
                if(ihandler.AdsBannerPosition(ref anchored, ref mrect, ref eplacement, ref eposition) ) {
                    shared.bannerPosition(anchored);
                    if(eplacement != "discover") {
                        shouldShowRefined = true;
                    }
                }
            }

            if(fromIphone) {
                shouldShowRefined = shouldShow && !adsRemoved && eplacement != "discover";
                // accompany various need of invoking update banner ad
            }

            if(force) {
                // to be insisted as is
                shouldShowRefined = shouldShow && eplacement != "discover";
            }
        }

        shared.bannerShow(shouldShowRefined, mrect, eplacement, eposition);
    }

    /// <summary>
    /// The first call logs once Time.time reaches the delay (1 by default). It then clears
    /// allowUpdateNative, so later calls log nothing while that flag stays false.
    /// </summary>
    public static void potentialNative(string placement)
    {
        if(allowUpdateNative && 
            Time.time - tickerNative >= shared.getParamDouble( "native_potential_delay", 1 ) )
        {
            allowUpdateNative = false;
            tickerNative = Time.time;
            
            TALNOZOEvent.create("ad_native_potential").param<string >("placement", placement).log();
        }
    }

    /// <summary>
    /// Adding 10 marks the corner variants, and adding 20 marks the scaled ones.
    /// AdsManagerAndroid.bannerPosition ignores the value.
    /// </summary>
    public enum AnchoredPosition {
        none = 0, 

        // real sizing
        bottom = 1, right = 2, 
        bottom_right = 1 + 10, bottom_left = 2 + 10,

        // scaled 1.25 for dpi
        bottom_rightX = 1 + 20, bottom_leftX = 2 + 20,
    }

    public interface IHandler
    {
        bool AdsBannerPosition(ref AnchoredPosition anchoredPosition, ref bool mrect, ref string eplacement, ref string eposition);
    }

    public static AdsManagerAndroid shared = new AdsManagerAndroid();
    
    public abstract void bannerPosition(AnchoredPosition aposition);
    public abstract void bannerShow(bool show, bool mrect, string placement, string position);

    public abstract void placementShow(string placement_name, int filter);
    public abstract void rewardedCache();
    public abstract bool rewardedReady(string placement);
    public abstract void rewardedShow(string placement);

    public abstract string getParamString(string key, string defval);
    public abstract double getParamDouble(string key, double defval);

    public abstract string getABGroup(string name);
    public abstract void ABApplyTo(string name, string group_);
    public abstract bool canShowPlacement();

}
