/*
 * Turns the touches its GSTouchPerformer reports into a button. It holds at most one touch at a
 * time and shows pressed or unpressed through the sprite's colour and an optional sprite id. Awake
 * registers it as the performer's handler, so every touch call arrives through that performer.
 * Listeners are the handlers list plus the touch manager's default button handler, gathered fresh
 * for each notification.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

/// <summary>
/// A press on the performer that is released inside it is a click. Listeners in handlers and the
/// touch manager's default handler get began, state and click.
/// </summary>
[RequireComponent(typeof(GSTouchPerformer))]
public class GSButton : MonoBehaviour, GSTouchPerformer.IHandler
{
    public interface IHandler
    {
        void buttonBegan(GSTouchPerformer.IHandler button);
        void buttonUpdateState(GSTouchPerformer.IHandler button);
        void buttonClick(GSTouchPerformer.IHandler button);
    }

    /// <summary>
    /// The sound played on every click; it is static, so one value serves all buttons.
    /// </summary>
    public static string defaultButtonClickSound;

    [SerializeField] tk2dBaseSprite _sprite;
    [SerializeField] bool _isEnabled = true;
    [SerializeField] Color _spriteColorUnpressed = Color.white;
    [SerializeField] Color _pressedColor = new Color(0.5f, 0.5f, 0.5f, 1.0f);
    /// <summary>
    /// -1 means the sprite id is left as it is, because refreshPressed only applies ids of 0 or
    /// more.
    /// </summary>
    [SerializeField] int _spriteIdUnpressed = -1;
    [SerializeField] int _pressedSpriteId = -1;

    /// <summary>
    /// This list is not serialized, so listeners have to be added from code at run time.
    /// </summary>
    [System.NonSerialized] public List<IHandler> handlers = new List<IHandler>();
    [System.NonSerialized] readonly GSValues _values = new GSValues { values = new Dictionary<string, object>() };

    GSTouchPerformer _performer;
    GSTouch _touch;
    bool _pressed;

    public static bool isButtonClass(GSTouchPerformer.IHandler handler)
    {
        return handler is GSButton;
    }

    public GSTouchPerformer.IHandler asHandler
    {
        get { return this; }
    }

    public tk2dBaseSprite sprite
    {
        get
        {
            // When no sprite was assigned, this falls back to the tk2dBaseSprite on the same
            // object and caches it.
            if (_sprite == null) _sprite = GetComponent<tk2dBaseSprite>();
            return _sprite;
        }
    }

    public Color spriteColorUnpressed
    {
        get { return _spriteColorUnpressed; }
        set { _spriteColorUnpressed = value; }
    }

    public Color pressedColor
    {
        get { return _pressedColor; }
        set { _pressedColor = value; }
    }

    public int spriteIdUnpressed { set { _spriteIdUnpressed = value; } }
    public int pressedSpriteId { set { _pressedSpriteId = value; } }

    /// <summary>
    /// Disabling lets go of a held press; a disabled button holds a press without showing or clicking
    /// it, so the press reaches nothing behind it.
    /// </summary>
    public bool isEnabled
    {
        get { return _isEnabled; }
        set
        {
            if (_isEnabled == value) return;
            _isEnabled = value;
            // Only disabling cancels, and only when a touch is held; the null check covers a scene
            // without a touch manager.
            if (!value && _touch != null && GSTouchManager.shared != null)
            {
                GSTouchManager.shared.cancelTouches(_touch, this);
            }
            // Dropping the touch and press on disable lets refreshPressed show the unpressed look
            // and report it to listeners.
            _touch = value ? _touch : null;
            _pressed = _pressed && value;
            refreshPressed();
        }
    }

    public bool pressed
    {
        get { return _pressed; }
        set
        {
            // The early return keeps listeners from getting buttonUpdateState when nothing
            // changed.
            if (_pressed == value) return;
            _pressed = value;
            refreshPressed();
        }
    }

    public Dictionary<string, object> values
    {
        get { return _values.values; }
        set { _values.values = value; }
    }

    /// <summary>
    /// Reads a named value from the values dictionary through GSValues, falling back to
    /// defaultValue; valueofs does the same for value types.
    /// </summary>
    public T valueof<T>(string name, T defaultValue = null) where T : class
    {
        return _values.getat(name, defaultValue);
    }

    public T valueofs<T>(string name, T defaultValue) where T : struct
    {
        return _values.getats(name, defaultValue);
    }

    /// <summary>
    /// Shows the current state on the sprite and tells the listeners.
    /// </summary>
    public void refreshPressed()
    {
        var s = sprite;
        if (s != null)
        {
            s.color = _pressed ? _pressedColor : _spriteColorUnpressed;
            // The pressed or unpressed id is chosen the same way as the colour, and a negative id
            // leaves the sprite frame alone.
            int id = _pressed ? _pressedSpriteId : _spriteIdUnpressed;
            if (id >= 0) s.spriteId = id;
        }
        // This loops over a fresh copy, so a listener may change handlers during the call.
        foreach (var h in _listeners()) h.buttonUpdateState(this);
    }

    void Awake()
    {
        _performer = GetComponent<GSTouchPerformer>();
        _performer.handler = this;
    }

    void OnDisable()
    {
        // The touch and press are cleared directly, without refreshPressed, so no listener hears
        // of this change.
        _touch = null;
        _pressed = false;
    }

    List<IHandler> _listeners()
    {
        var list = new List<IHandler>(handlers);
        var manager = GSTouchManager.shared;
        var def = manager != null ? manager.defaultButtonHandler as IHandler : null;
        // The default handler is added last, and only if it is not already in handlers, so it is
        // never told twice.
        if (def != null && !list.Contains(def)) list.Add(def);
        return list;
    }

    bool _isInside(GSTouch touch)
    {
        // The touch counts as inside if, for any camera, its world position converted to this
        // object's local space falls in the performer's region.
        foreach (Camera cam in Camera.allCameras)
        {
            if (_performer.isInTouchRegion(transform.InverseTransformPoint(touch.positionWorld(cam)))) return true;
        }
        return false;
    }

    public bool touchBegan(GSTouchPerformer touchPerformer, GSTouch touch, ReadOnlyCollection<GSTouchPerformer> casted)
    {
        // Only one touch is held at a time; a new touch that arrives while one is held gets false.
        if (_touch != null) return false;
        _touch = touch;
        // A disabled button still keeps the touch, so touchEnded can clear it, but it skips the
        // listeners and the pressed look.
        if (!_isEnabled) return true;
        foreach (var h in _listeners()) h.buttonBegan(this);
        // buttonBegan is sent before the press shows, so listeners receive began first and then
        // updateState.
        pressed = true;
        return true;
    }

    public void touchMoved(GSTouchPerformer touchPerformer, GSTouch touch, bool isRayCast)
    {
        if (touch != _touch) return;
        // Dragging off removes the pressed look and dragging back on restores it. A ray-cast hit
        // counts as inside without the camera test.
        pressed = _isEnabled && (isRayCast || _isInside(touch));
    }

    /// <summary>
    /// Only a real release inside is a click; a cancelled press ends with no click.
    /// </summary>
    public void touchEnded(GSTouchPerformer touchPerformer, GSTouch touch, bool isRayCast)
    {
        if (touch != _touch) return;
        _touch = null;
        // Example: a finger pressed here, dragged off and lifted has phase Ended but fails the
        // inside test, so there is no click. A Canceled phase never clicks.
        bool click = _isEnabled && touch.phase == TouchPhase.Ended && (isRayCast || _isInside(touch));
        // The button is unpressed before the click handlers run, so they see it already released.
        pressed = false;
        if (!click) return;
        GSUtils.PlaySound(defaultButtonClickSound);
        foreach (var h in _listeners()) h.buttonClick(this);
    }

    /// <summary>
    /// One press clicks one button: a second button under the same press is refused.
    /// </summary>
    public void touchDuplicate(GSTouchPerformer from, GSTouchPerformer to, GSTouchPerformer.enTouchDuplicate mode, ref bool canDuplicate)
    {
        var other = from != null ? from : to;
        // The other performer is from when it is set, otherwise to. Only duplicates of mode Same
        // onto a different button are refused; any other handler type is allowed.
        if (mode == GSTouchPerformer.enTouchDuplicate.Same && other != null && other != _performer && isButtonClass(other.handler))
        {
            canDuplicate = false;
        }
    }
}
