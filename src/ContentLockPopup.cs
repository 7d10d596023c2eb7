/*
 * Popup shown over locked content and driven by the popup manager through its handler interface.
 * It reports its own GameObject as root, a fixed depth of 10, no escape handling and the default
 * animation, and leaves the opening, closing, animation and re-transform hooks empty. Its click
 * handler closes the popup; for the rewarded button it also plays a rewarded ad when one is ready,
 * then replays the stored buffer button into the main scene processor.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ContentLockPopup : MonoBehaviour, GSPopupManager.IHandler
{
    [SerializeField] private GSButton _btnClose;
    [SerializeField] private GSButton _btnRewarded;
    [SerializeField] private GSButton _btnSubscriptions;
    [SerializeField] public TALNOZOCore.UPJThreadedSprite iconSprite;
    [SerializeField] private MainScene.Processor mainScreenProcessor;
    [NonSerialized] public bool isFromCategories;
    [SerializeField] public GSButton bufferButton;
    
    public GameObject popupGetRoot()
    {
        return gameObject;
    }
    
    public void popupOpening(GSPopupManager.IHandler popup, bool opened)
    {
    }
    
    public void popupClosing(GSPopupManager.IHandler popup, bool closed)
    {
    }
    
    public float popupDepth()
    {
        return 10;
    }

    public bool popupPerformEscape()
    {
        return false;
    }
    
    public bool popupDefaultAnimation()
    {
        return true;
    }
    
    public void popupAnimationState(float state)
    {
    }
    
    public void popupBeforeReTransform(GSPopupManager.ReTransformType type)
    {
    }
    
    public void PopupAfterReTransform(GSPopupManager.ReTransformType type)
    {
    }
    
    public bool buttonClick(GSTouchPerformer.IHandler button)
    {
        // Returns true only for the close and rewarded buttons; any other button returns false.
        if (button == _btnClose.asHandler)
        {
            GSPopupManager.shared.popupClose(this, true);
            return true;
        }

        if (button == _btnRewarded.asHandler)
        {
            GSPopupManager.shared.popupClose(this, false);
            // The placement depends on isFromCategories, which must be set before the popup opens;
            // the ready check and the show call use the same placement.
            string placement = isFromCategories ? "categories_unlock" : "discover_unlock";
            if(AdsManagerOld.shared.rewardedReady(placement))
                AdsManagerOld.shared.rewardedShow(placement);
            // Runs whether or not an ad was ready, so the buffered main-screen action goes ahead
            // even when no ad is shown.
            mainScreenProcessor.buttonClick(bufferButton);
            return true;
        }
        return false;
    }
}
