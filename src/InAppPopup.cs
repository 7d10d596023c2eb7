/*
 * Popup that opens and closes through the shared popup manager, with IsActive recording whether
 * Show or Hide was called last. Its manager callbacks return fixed defaults: depth 10, no escape
 * handling and the default animation. Subclasses can override them.
 */
using UnityEngine;

public class InAppPopup : MonoBehaviour, GSPopupManager.IHandler
{
    public bool IsActive { get; private set; }

    
	public virtual GameObject popupGetRoot() { return gameObject; }
	public virtual void popupOpening(GSPopupManager.IHandler popup, bool opened) {
        if (popup == this && !opened)
        {
        }
    }

	public virtual void popupClosing(GSPopupManager.IHandler popup, bool closed) {
    }

	public virtual float popupDepth() { return 10; }
	public virtual bool popupPerformEscape() { return false; }
	public virtual bool popupDefaultAnimation() { return true; }
	public virtual void popupAnimationState(float state) {}
    public virtual void popupBeforeReTransform(GSPopupManager.ReTransformType type) { }
	public virtual void PopupAfterReTransform(GSPopupManager.ReTransformType type) { }



    public void Show()
    {
        // Unity's overloaded equality makes this true once the component is destroyed, so Show
        // does nothing on a destroyed popup.
        if (this == null)
        {
            return;
        }
        GSPopupManager.shared.popupOpen(this, true);
        IsActive = true;
    }

    public void Hide()
    {
        GSPopupManager.shared.popupClose(this, true);
        IsActive = false;
    }

    public bool buttonClick(GSTouchPerformer.IHandler button)
    {
        return false;
    }
}
