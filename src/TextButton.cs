/*
 * Couples a GSUIText label with its GSButton. Setting text re-measures the label and resizes the
 * GSTouchPerformer hit box around it, and button state changes recolor the label and an optional
 * sprite and mirror onto an optional second button. Awake runs _initialize, which reassigns the
 * current text to itself so the size and hit box are ready, and Start registers this object as a
 * handler of the GSButton. With ExecuteInEditMode this also runs in the editor.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(GSButton))]
public class TextButton : MonoBehaviour, GSButton.IHandler {
    [SerializeField] public GSUIText _uiText;
    [SerializeField] public tk2dBaseSprite pressedSprite;
    [SerializeField] public GSButton  pressedButton;
    [SerializeField] public Color    colorPressed    = new Color(0.5f, 0.5f, 0.5f, 0.5f);
    [SerializeField] public Color    colorUnPressed  = Color.white;
    [SerializeField] public Color    colorDisabled   = Color.white;
    [SerializeField] public Vector2  additiveZone = Vector2.zero;
    [SerializeField] public bool     shouldChangeButtonText = true;
    [SerializeField] public enAdditiveMode additiveMode = enAdditiveMode.additive;
    GSTouchPerformer _touchPerformer;
    GSButton _button;

    /// <summary>
    /// Fetched lazily so callers work before Awake; it is null when no GSUIText is on the object.
    /// </summary>
    public GSUIText uiText {
        get {
            if( _uiText == null ) {
                _uiText = GetComponent<GSUIText>();
            }

            return _uiText;
        }
    }

    public GSButton button {
        get {
            if( _button == null ) {
                _button = GetComponent<GSButton>();
            }

            return _button;
        }
    }

    void Awake() {
        _initialize();
    }

    void Start() {
        button.handlers.Add(this);
    }

    [SerializeField] Vector2 _textSize = Vector2.zero;
    public Vector2 textSize { 
        get {
            return _textSize;
        }
    }

    public string text {
        get { 
            return uiText.text;
        }
        set {
            // Setting text before Awake triggers _initialize, which sets text again; once
            // GetComponent has found a GSTouchPerformer, the nested call skips this branch and
            // proceeds.
            if ( _touchPerformer == null ) {
                _initialize();
            }

            uiText.text = value;

            Bounds bounds = uiText.bounds;
            _textSize = bounds.size;

			Vector3 boxSize = bounds.size;

            // With bounds of 2×0.5 and additiveZone 1×0.4, additive gives 3×0.9, minimum keeps
            // 2×0.5, strong gives 1×0.4, and none leaves the hit box untouched.
            switch( additiveMode ) {
            	case enAdditiveMode.additive:
				boxSize += new Vector3( additiveZone.x, additiveZone.y, 0 );
				break;

				case enAdditiveMode.minimum: 
				if( boxSize.x < additiveZone.x )
					boxSize.x = additiveZone.x;
				if( boxSize.y < additiveZone.y )
					boxSize.y = additiveZone.y;
				break;

				case enAdditiveMode.strong: 
				boxSize.x = additiveZone.x;
                boxSize.y = additiveZone.y;
				break;
            }

            if( additiveMode != enAdditiveMode.none ) {
            	_touchPerformer.boxCenter = bounds.center;
            	_touchPerformer.boxSize = boxSize;
            }
        }
    }

    public void _initialize() {
        _touchPerformer = GetComponent<GSTouchPerformer>();
        if( uiText != null ) {
            this.text = _uiText.text;
        }
    }

    public enum enAdditiveMode {
        additive,
        minimum,
        strong,
        none
    }

    public virtual void buttonBegan(GSTouchPerformer.IHandler button) {
    }

    /// <summary>
    /// Disabled outranks pressed: a disabled button shows colorDisabled even while pressed. The
    /// cast expects the handler to be a GSButton.
    /// </summary>
    public virtual void buttonUpdateState(GSTouchPerformer.IHandler button) {
        GSButton b          = button as GSButton;
        Color    new_color  = b.isEnabled? 
                              (b.pressed? colorPressed : colorUnPressed) : colorDisabled;

        if (uiText  != null) uiText.color         = new_color;
        if (pressedSprite  != null) pressedSprite.color   = new_color;
        if (pressedButton  != null) {
            pressedButton.pressed = b.pressed;
            pressedButton.isEnabled = b.isEnabled; 
        }
    }

    public virtual void buttonClick(GSTouchPerformer.IHandler button) {
    }

}
