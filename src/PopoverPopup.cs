/*
 * A popover popup that floats next to a touch target, with a title, close button and a fixed pool
 * of text buttons and separator lines. Callers clear the buttons, add the ones they need, then
 * call popoverLayout to place the content above or below the target. The content stays within the
 * fill area, and a triangle points at the target. Opening and closing go through the shared popup
 * manager.
 */
using UnityEngine;

public class PopoverPopup : MonoBehaviour, GSPopupManager.IHandler {
    [SerializeField] TextButton[] _btns;

    [SerializeField] GSLayoutV2[] _layoutLines;

    [SerializeField] public GSUIText tTitle;

    [SerializeField] public GSLayoutV2 layoutContent;

    [SerializeField] public GSLayoutV2 layoutFill;

    [SerializeField] public GameObject gobjTriangleDown;

    [SerializeField] public GameObject gobjTriangleUp;

    [SerializeField] GSButton _btnClose;

    public delegate void DelegateCloseBackground();
    /// <summary>
    /// Runs only when the close button is pressed, just before the popup closes.
    /// </summary>
    [System.NonSerialized] public DelegateCloseBackground delegateCloseBackground;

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

    /// <summary>
    /// The close button closes the popup with true and reports the click as handled. A pooled text
    /// button closes it with false and returns false, so the click is reported as not handled.
    /// </summary>
    public bool buttonClick(GSTouchPerformer.IHandler button) {
        if (button == _btnClose.asHandler) {
            if (delegateCloseBackground != null) {
                delegateCloseBackground.Invoke();
            }
            GSPopupManager.shared.popupClose(this, true);
            return true;
        }
        foreach (TextButton bt in _btns) {
            if (button == bt.button.asHandler) {
                GSPopupManager.shared.popupClose(this, false);
                return false;
            }
        }
        return false;
    }

    /// <summary>
    /// Hides all pooled buttons and lines and marks their layouts as unused. changeRect doubles as
    /// the in-use flag that addButton reads.
    /// </summary>
    public void clearButtons() {
        foreach (TextButton bt in _btns) {
            bt.gameObject.SetActive(false);
            bt.GetComponent<GSLayoutV2>().changeRect = false;
        }
        foreach (GSLayoutV2 lt in _layoutLines) {
            lt.gameObject.SetActive(false);
            lt.changeRect = false;
        }
    }

    /// <summary>
    /// Takes the first separator line not yet in use and the first inactive button. The pressed
    /// colour is derived with GameUtils.colora and 0.5, and the unpressed colour is the given one.
    /// If every button is already active, it logs an error and returns null.
    /// </summary>
    public TextButton addButton(Color color) {
        foreach(GSLayoutV2 lt in _layoutLines) {
            if (!lt.changeRect) {
                lt.gameObject.SetActive(true);
                lt.changeRect = true;
                break;
            }
        }
        foreach(TextButton bt in _btns) {
            if (!bt.gameObject.activeSelf) {
                bt.gameObject.SetActive(true);
                bt.GetComponent<GSLayoutV2>().changeRect = true;
                bt.colorPressed = GameUtils.colora(color, 0.5f);
                bt.colorUnPressed = color;
                bt.buttonUpdateState(bt.button);
                return bt;
            }
        }
        Debug.LogError("CODE ERROR empty addButton");
        return null;
    }

    public void popoverLayout(GSTouchPerformer tp) {
        // The target's touch box corners, bottom-left and top-right, go from its local space into
        // the fill layout's local space.
        Vector3 tleft = tp.transform.TransformPoint(tp.boxCenter.x - tp.boxSize.x * 0.5f, tp.boxCenter.y - tp.boxSize.y * 0.5f, 0f);
        Vector3 tright = tp.transform.TransformPoint(tp.boxCenter.x + tp.boxSize.x * 0.5f, tp.boxCenter.y + tp.boxSize.y * 0.5f, 0f);
        Transform fparent = layoutFill.transform;

        tleft = fparent.InverseTransformPoint(tleft);
        tright = fparent.InverseTransformPoint(tright);

        Vector3 lc = layoutContent.transform.localPosition;
        Transform triangle = null;

        // If the content fits under the box's bottom edge within the fill's lower half-height, it
        // goes below with the upward triangle. Otherwise it goes above the box's top edge with the
        // downward triangle.
        if (tleft.y - layoutContent.cheight >= -layoutFill.cheight*0.5f) {
            lc.y = tleft.y - layoutContent.cheight*0.5f;
            lc.x = (tleft.x + tright.x) * 0.5f;
            gobjTriangleDown.SetActive(false);
            gobjTriangleUp.SetActive(true);
            triangle = gobjTriangleUp.transform;
        }else {
            lc.y = tright.y + layoutContent.cheight*0.5f;
            lc.x = (tleft.x + tright.x) * 0.5f;
            gobjTriangleDown.SetActive(true);
            gobjTriangleUp.SetActive(false);
            triangle = gobjTriangleDown.transform;
        }

        // hc and hf are half-widths. The content's centre may range from hc-hf to hf-hc, so it
        // stays inside the fill.
        float hc = layoutContent.cwidth*0.5f;
        float hf = layoutFill.cwidth*0.5f;

        if (lc.x < hc-hf) {
            // Once the content is clamped, the triangle shifts toward the target, capped at ±2.04.
            // With hf=5, hc=2 and lc.x=-4, the content moves to -3 and the triangle to -1.
            triangle.localPosition = GSUtils.vec3x(triangle.localPosition, Mathf.Max(-2.04f, hf-hc+lc.x));
            lc.x = hc-hf;
        }else if (lc.x > hf-hc) {
            triangle.localPosition = GSUtils.vec3x(triangle.localPosition, Mathf.Min(2.04f, -hf+hc+lc.x));
            lc.x = hf-hc;
        }else {
            triangle.localPosition = GSUtils.vec3x(triangle.localPosition, 0f);
        }

        layoutContent.transform.localPosition = lc;
    }
}
