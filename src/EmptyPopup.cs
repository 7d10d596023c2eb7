/*
 * Base popup handler with no behaviour of its own: it gives its own GameObject as the popup root,
 * a depth of 10, no escape handling and the default animation. Every open, close, animation and
 * re-transform callback is left empty for subclasses to override.
 */
using UnityEngine;

public class EmptyPopup : MonoBehaviour, GSPopupManager.IHandler
{
    #region GSPopupManager interface

    public virtual GameObject popupGetRoot()
    {
        return gameObject;
    }

    public virtual void popupOpening(GSPopupManager.IHandler popup, bool opened)
    {
    }

    public virtual void popupClosing(GSPopupManager.IHandler popup, bool closed)
    {
    }

    public virtual float popupDepth()
    {
        return 10.0f;
    }

    public virtual bool popupPerformEscape()
    {
        return false;
    }

    public virtual bool popupDefaultAnimation()
    {
        return true;
    }

    public virtual void popupAnimationState(float state)
    {
    }

    public virtual void popupBeforeReTransform(GSPopupManager.ReTransformType type)
    {
    }

    public virtual void PopupAfterReTransform(GSPopupManager.ReTransformType type)
    {
    }

    #endregion
}
