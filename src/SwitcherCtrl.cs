/*
 * Toggle switch whose look follows ison over a quarter-second animation. Each frame, _updateState
 * moves _animstate toward 1 or 0 and, while it moves, blends the background colour, fades the fill
 * and slides the dot. A touch that ends with isRayCast true flips ison, notifies the handler and
 * plays a sound.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(GSTouchPerformer))]
public class SwitcherCtrl : MonoBehaviour, GSTouchPerformer.IHandler
{
    bool _isTouched = false;
    /// <summary>
    /// Animation progress, from 0 for off to 1 for on.
    /// </summary>
    float _animstate = 0.0f;
    bool _ison = false;

    [NonSerialized]
    public SwitcherCtrl.IHandler handler;

    [SerializeField]
    Transform _trDot;
    [SerializeField]
    tk2dSprite _spriteBackground;
    [SerializeField]
    tk2dSprite _spriteFill;
    [SerializeField]
    Color _colorOff = Color.white;
    [SerializeField]
    Color _colorOn = Color.white;

    bool _isEnabled = true;

    const float _dotMoveLeft = -0.4f;
    const float _dotMoveRight = 0.32f;

    #region

    public bool ison
    {
        get { return _ison; }
        // Setting ison does not call the handler; the switch animates toward the new state over
        // the next frames.
        set { _ison = value; }
    }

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

    public interface IHandler
    {
        void switcherChanged(SwitcherCtrl ctrl);
    }

    #endregion

    #region Unity

    void Start()
    {
        GetComponent<GSTouchPerformer>().handler = this;
        // The forced pass draws once at start, so the visuals match ison even when nothing is
        // animating.
        _updateState(true);
    }

    void Update()
    {
        _updateState(false);
    }

    #endregion

    void _updateState(bool force)
    {
        bool should_update = false;
        if (_ison && (_animstate < 1.0f))
        {
            // A full change takes 0.25 seconds; at 60 fps each frame adds about 0.067.
            _animstate += (Time.deltaTime / 0.25f);
            if (_animstate > 1.0f)
                _animstate = 1.0f;
            should_update = true;
        }
        else if (!_ison && (_animstate > 0.0f))
        {
            _animstate -= (Time.deltaTime / 0.25f);
            if (_animstate < 0.0f)
                _animstate = 0.0f;
            should_update = true;
        }

        if (should_update || force)
        {
            // In right-to-left mode the dot moves the other way, while the colours still follow
            // _animstate.
            float dotState = GSUtils.rightToLeft ? 1.0f - _animstate : _animstate;

            _spriteBackground.color = Color.Lerp(_colorOff, _colorOn, _animstate);
            _spriteFill.color = new Color(_spriteFill.color.r, _spriteFill.color.g, _spriteFill.color.b, _animstate);

            var lc = _trDot.localPosition;
            // Dot x runs from -0.4 when off to 0.32 when on.
            lc.x = Mathf.Lerp(_dotMoveLeft, _dotMoveRight, dotState);
            _trDot.localPosition = lc;
        }
    }

    #region GSTouchPerformer.IHandler

    public bool touchBegan(GSTouchPerformer touchPerformer, GSTouch touch, System.Collections.ObjectModel.ReadOnlyCollection<GSTouchPerformer> casted)
    {
        if (_isTouched || !_isEnabled)
            return false;

        _isTouched = true;

        return true;
    }

    public void touchMoved(GSTouchPerformer touchPerformer, GSTouch touch, bool isRayCast)
    {
    }

    public void touchEnded(GSTouchPerformer touchPerformer, GSTouch touch, bool isRayCast)
    {
        // Only a touch ending with isRayCast true toggles; _isTouched is cleared either way, so
        // the next touch is accepted.
        if (isRayCast)
        {
			_ison = !_ison;

			if (handler != null)
				handler.switcherChanged(this);

            GSUtils.PlaySound("switch");
        }
        _isTouched = false;

    }

    public void touchDuplicate(GSTouchPerformer from, GSTouchPerformer to, GSTouchPerformer.enTouchDuplicate mode, ref bool canDuplicate)
    {
        // Touches are never duplicated to another performer.
        canDuplicate = false;
    }

    #endregion
}
