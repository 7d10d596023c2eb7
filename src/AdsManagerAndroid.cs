/*
 * Puts the ad calls of the abstract base into effect by forwarding them to the AdsManager that
 * AdsManagerSingleton creates in its Awake, so that object must exist before any call here.
 * Interstitial and rewarded requests are dropped while adsRemoved is true. Banners always go to
 * the bottom. Remote parameters fall back to the caller's default, and A/B lookups return nothing.
 */
using CalroRex.Ads;
using UnityEngine;

public class AdsManagerAndroid : AdsManagerOld
{
    private const string __module__ = "__Internal";

    private readonly AdsManager _adsManager = AdsManagerSingleton.adsManager;

    private const string _BANNER_PLACEMENT= "banner_placement";

    public AdsManagerAndroid()
    {
    }

    public override void bannerPosition(AnchoredPosition aposition)
    { }

    /// <summary>
    /// Only show is used; mrect, placement and position are ignored.
    /// </summary>
    public override void bannerShow(bool show, bool mrect, string placement, string position)
    {
        if (show)
        {
            AdsManagerSingleton.adsManager.ShowBanner(EasyBannerPosition.bottom);
        }
        else
        {
            AdsManagerSingleton.adsManager.HideBanner();
        }
    }

    /// <summary>
    /// filter is a bit set of PlacementRate (1) and PlacementInterstitial (2). With filter 3 and
    /// adsRemoved true, it becomes 1, but the !adsRemoved test below still blocks the interstitial.
    /// With filter 2 and ads active, the interstitial is shown.
    /// </summary>
    public override void placementShow(string placement_name, int filter)
    {
        if ((filter & PlacementInterstitial) != default(int) && adsRemoved)
        {
            filter &= ~PlacementInterstitial;
        }

        // A bought subscription skips every placement, even one whose bits survive the filter.
        if(PuzzlesAbSubscriptionManager.IsSubsBought) {
            return;
        }

        if(!adsRemoved && filter != 0)
        {
            AdsManagerSingleton.adsManager.ShowInterstitial(placement_name);
        }
    }

    private bool IsMainPlacement()
    {
        return false;
    }

    /// <summary>
    /// IsMainPlacement returns false, so this result is always false.
    /// </summary>
    public override bool canShowPlacement()
    {
        return IsMainPlacement() && !PuzzlesAbSubscriptionManager.IsSubsBought;
    }

    /// <summary>
    /// The cache call is skipped while ads are removed, and so is the show call below.
    /// </summary>
    public override void rewardedCache()
    {
        if (!AdsManagerOld.adsRemoved)
            AdsManagerSingleton.adsManager.CacheRewarded();
        
    }

    public override bool rewardedReady(string placement)
    {
        if (!AdsManagerOld.adsRemoved)
        {
            return AdsManagerSingleton.adsManager.IsRewardedReady(placement);
        }
        return false;
    }

    public override void rewardedShow(string placement)
    {
        if (!AdsManagerOld.adsRemoved)
            AdsManagerSingleton.adsManager.ShowRewardedVideo(placement);
    }
    
    /// <summary>
    /// Returns the default as given, so potentialNative's "native_potential_delay" comes out as 1
    /// second.
    /// </summary>
    public override string getParamString(string key, string defval)
    {
        return defval;
    }
    
    public override double getParamDouble(string key, double defval)
    {
        return defval;
    }
    
    public override string getABGroup(string name)
    {
        return null;
    }

    public override void ABApplyTo(string name, string group_)
    {
    }
    
}
