/*
 * Shows a single picture as a popup. The popup and layout hooks are implemented as overridable
 * methods, and most of them do nothing. When the picture's layout updates, the sprite is resized
 * to a square. A click on the close button asks the shared popup manager to close the popup.
 */
using UnityEngine;

/// <summary>
/// Full-picture preview closed only by its close button.
/// </summary>
public class PreviewPopup : MonoBehaviour, GSPopupManager.IHandler, GSLayoutV2.IHandler {
    [SerializeField] GSButton _btnClose;

    /// <summary>
    /// Its GameObject is matched against the updated layout in layoutUpdated, so the sizing applies
    /// only to this picture's own layout.
    /// </summary>
    [SerializeField] public TALNOZOCore.UPJThreadedSprite thSpritePicture;

    public virtual GameObject popupGetRoot() {
        return gameObject;
    }

    public virtual void popupOpening(GSPopupManager.IHandler popup, bool opened) {
    }

    public virtual void popupClosing(GSPopupManager.IHandler popup, bool closed) {
    }

    public virtual float popupDepth() {
        return 5f;
    }

    /// <summary>
    /// Always returns false; the only close request this class makes itself is in buttonClick.
    /// </summary>
    public virtual bool popupPerformEscape() {
        return false;
    }
    public virtual bool popupDefaultAnimation() {
        return true;
    }
    public virtual void popupAnimationState(float state) {
    }
    public virtual void popupBeforeReTransform(GSPopupManager.ReTransformType type) {
    }
    public virtual void PopupAfterReTransform(GSPopupManager.ReTransformType type) {
    }

    public virtual void layoutUpdated(GSLayoutV2 layout) {
        // Keeps the picture square at the smaller side of its layout, so width 6 and height 4 give
        // a 4 by 4 sprite.
        if (layout.gameObject == thSpritePicture.gameObject) {
            float s = Mathf.Min(layout.cwidth, layout.cheight);
            thSpritePicture.sprite.size = new Vector2(s,s);
        }
    }

    /// <summary>
    /// Returns true only for the close button, after asking the manager to close this popup with
    /// true; any other button returns false.
    /// </summary>
    public bool buttonClick(GSTouchPerformer.IHandler button) {
        if (button == _btnClose.asHandler) {
            GSPopupManager.shared.popupClose(this, true);
            return true;
        }
        return false;
    }
}
