/*
 * A drag handle that snaps to one of `divisions` evenly spaced stops along local x, from -limit to
 * +limit, mirrored for right-to-left. It stretches a fill bar over the background to match. Touch
 * moves become a stop index applied through _setDivision, which notifies the handler and plays a
 * sound. Setting division from code moves the handle silently. limit depends on whether the popup
 * layout is phone portrait.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(GSTouchPerformer))]
public class Sizer : MonoBehaviour, GSTouchPerformer.IHandler
{
    public interface IHandler
    {
        void sizerMoved(Sizer sizer);
        void sizerEnded(Sizer sizer);
    }

    /// <summary>
    /// Set from touchBegan to touchEnded, so a second touch is refused.
    /// </summary>
    bool _isTouched = false;
    Vector3 _startPosition = Vector2.zero;
    int _division = 0;

    [NonSerialized]
    public int divisions = 18;
    [SerializeField]
    GSColorMesh _cmBackground;
    [SerializeField]
    GSColorMesh _cmSliced;

    [NonSerialized]
    public IHandler handler;

    [SerializeField]
    float _limitPositionPhone = 1.0f;
    [SerializeField]
    float _limitPositionPad = 1.0f;

    #region

    /// <summary>
    /// Turning it off cancels this component's touches through GSTouchManager, which ends any drag
    /// in progress.
    /// </summary>
    bool _isEnabled = true;
    public bool isEnabled
    {
        get { return _isEnabled; }
        set
        {
            if (_isEnabled != value)
            {
                _isEnabled = value;
                if (!_isEnabled)
                {
                    GSTouchManager.shared.cancelTouches(null, this);
                }
            }
        }
    }

    #endregion

    void _setDivision(int d, bool handle)
    {
        float limit = (GSPopupManager.shared.layoutOrientation == GSPopupManager.Orientation.PhonePortrait ? 
            _limitPositionPhone: _limitPositionPad);

        bool changed = _division != d;

        _division = d;
        
        // Stops are spaced so the first is at -limit and the last at +limit; limit 1 with 18
        // divisions gives a step of 2/17, about 0.118.
        float step = 2.0f * limit / (divisions - 1);
        
        Vector3 vp = base.transform.localPosition;
        vp.x = GSUtils.rightToLeft ? limit - step * _division : -limit + step * _division;
        base.transform.localPosition = vp;

        // The fill grows with _division / divisions, so the last stop (divisions - 1) stays short
        // of the full width. It is pinned to the left edge, or to the right edge in right-to-left
        // mode. Example: background 9 wide at division 6 of 18 gives width 3.
        float width = _cmBackground.size.x * _division / divisions;
        _cmSliced.size = new Vector2(width, _cmBackground.size.y);
        _cmSliced.transform.localPosition = GSUtils.vec3x(_cmSliced.transform.localPosition,
            GSUtils.rightToLeft ? _cmBackground.size.x * 0.5f - width * 0.5f : _cmBackground.size.x * -0.5f + width * 0.5f);

        if (handle && handler != null)
            handler.sizerMoved(this);
        // The sound plays only when the stop actually changes, but sizerMoved fires on every
        // handled call.
        if (handle && changed)
            GSUtils.PlaySound("numbers");
    }

    public int division
    {
        get { return _division; }
        set { _setDivision(value, false); }
    }

    void Start()
    {
        GetComponent<GSTouchPerformer>().handler = this;
        // Applies the current stop once so the handle and fill match it from the start.
        _setDivision(_division, false);
    }

    #region GSTouchPerformer.IHandler

    public bool touchBegan(GSTouchPerformer touchPerformer, GSTouch touch, System.Collections.ObjectModel.ReadOnlyCollection<GSTouchPerformer> casted)
    {
        if (_isTouched || !_isEnabled)
            return false;

        _isTouched = true;

        // Drag offsets are measured from the position where the touch began.
        _startPosition = base.transform.localPosition;

        return true;
    }

    public void touchMoved(GSTouchPerformer touchPerformer, GSTouch touch, bool isRayCast)
    {
        float limit = (GSPopupManager.shared.layoutOrientation == GSPopupManager.Orientation.PhonePortrait ?
            _limitPositionPhone : _limitPositionPad);

        // The world drag delta is turned into the parent's space and added to the starting
        // position.
        Vector3 newPosition = _startPosition + base.transform.parent.InverseTransformDirection((touch.positionWorld() - touch.beganPositionWorld()));

        float step = 2.0f * limit / (divisions - 1);
        // Adding limit and subtracting half a step before CeilToInt rounds to the nearest stop,
        // clamped to 0..divisions-1. Example: limit 1, 11 divisions (step 0.2), x=0.05 gives 4.75,
        // ceil 5, the stop at 0.
        _setDivision(
            Mathf.Clamp(
                Mathf.CeilToInt(
                    GSUtils.rightToLeft ? (-newPosition.x + limit - step * 0.5f) / step : (newPosition.x + limit - step * 0.5f) / step
                ),
                0, divisions - 1),
            true);
    }

    public void touchEnded(GSTouchPerformer touchPerformer, GSTouch touch, bool isRayCast)
    {
        _isTouched = false;

        if (handler != null)
            handler.sizerEnded(this);
    }

    /// <summary>
    /// Touches are never duplicated to another performer.
    /// </summary>
    public void touchDuplicate(GSTouchPerformer from, GSTouchPerformer to, GSTouchPerformer.enTouchDuplicate mode, ref bool canDuplicate)
    {
        canDuplicate = false;
    }

    #endregion
}
