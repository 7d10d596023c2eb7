/*
 * Resizes a tk2d sliced sprite to wrap a GSUIText, growing its width and/or height with the text's
 * measured size plus padding but never below a minimum size, and optionally sliding it left as it
 * widens. Awake runs first and finds the text and the sprite when they are unset. OnEnable then
 * captures the minimum size and fits once, and Start subscribes to the text's size event and to a
 * GSLayoutV2 on the sprite. Every path ends in OnTextSizeChanged, and OnDestroy removes both
 * handlers.
 */
using UnityEngine;
using System.Collections;
using GSAction;
using GSAnchor;
namespace GSAction 
{
    public class GSTextBackground : MonoBehaviour {

        [SerializeField] private GSUIText           _text               = null;
        [SerializeField] private tk2dSlicedSprite   _background         = null;
        [SerializeField] private Vector2            _extraSize          = Vector2.zero;
        [SerializeField] private Vector2            _minSize            = Vector2.zero;
        [SerializeField] private bool               _minSizeFromDimention = true; // use dimensions from sprite as _minSize
        [SerializeField] private bool               _controlHeight      = false;
        [SerializeField] private bool               _controlWidth       = false;
        /// <summary>
        /// Last text size applied by OnTextSizeChanged; CheckSize compares the current size against
        /// it so it refits only when the text has changed since.
        /// </summary>
        private Vector2                             _textSize           = Vector2.zero;

        [SerializeField] private bool               _controlPostion     = false;
        private bool _isInited = false;
        /// <summary>
        /// Sprite's local position captured on the first positioned fit; later shifts are measured
        /// from it, not from the previous shifted position, so they don't accumulate.
        /// </summary>
        private Vector3             _pos = Vector3.zero;

        void Start()
        {
            _text.TextSizeChanged += OnTextSizeChanged;

            GSLayoutV2 layoutV2 = _background.GetComponent<GSLayoutV2>();
            if(layoutV2 != null)
            {
                layoutV2.LayoutUpdatedEventHandler += OnLayoutUpdated;
            }
        }
        
        void Awake()
        {

        // Awake runs before OnEnable, so these fallbacks are in place before OnEnable reads
        // _background and _text.
        if (_text == null)
        {
            _text = GetComponent<GSUIText>();
        }

        if (_background == null && transform.childCount > 0)
        {
            // Takes the first direct child that has a tk2dSlicedSprite; deeper descendants are not
            // searched.
            for (int i = 0; i < transform.childCount; i++)
            {
                tk2dSlicedSprite slicedSprite = transform.GetChild(i).GetComponent<tk2dSlicedSprite>();
                if (slicedSprite != null)
                {
                    _background = slicedSprite;
                    break;
                }
            }
        }
    }

    void OnEnable()
    {
        // The sprite's own dimensions are taken once, before any fit has enlarged them.
        if (_minSizeFromDimention)
        {
            _minSize = _background.dimensions;
            _minSizeFromDimention = false;
        }
        OnTextSizeChanged(this._text, this._text.textSize); // When layout has changed
        // Waits for the end of the frame and refits only if the text size has moved by more than
        // 0.001 on either axis since the fit above.
        StartCoroutine(CheckSize()); // Guaranteed text size change
    }

    IEnumerator CheckSize()
    {
        yield return new WaitForEndOfFrame();

        if ((Mathf.Abs(_text.textSize.x - _textSize.x) > 0.001f) || (Mathf.Abs(_text.textSize.y - _textSize.y) > 0.001f))
        {
            OnTextSizeChanged(this._text, _text.textSize);
        }
    }

    private void OnLayoutUpdated(GSLayoutV2 sender)
    {
        OnTextSizeChanged(this._text, _text.textSize);
    }

        #region changing text size
        private void OnTextSizeChanged(GSUIText gsText, Vector2 textSize)
        {         
            // With neither axis controlled nothing is resized and _textSize is left as it was.
            if (!_controlWidth && !_controlHeight)
            {
                return;
            }
            _textSize = textSize;

            Vector2 dimensions = _background.dimensions;
            if (_controlHeight)
            {
                // Text size is multiplied by 100, divided by the sprite scale, padded and clamped.
                // Example: text height 0.5, scale 1 and extra 20 give 70; with a minimum of 80 the
                // result is 80.
                dimensions.y = (_textSize.y * 100) / _background.scale.y + _extraSize.y;
                if (dimensions.y < _minSize.y)
                    dimensions.y = _minSize.y;
            }

            if (_controlWidth)
            {

                dimensions.x = (_textSize.x * 100) / _background.scale.x + _extraSize.x;
                if (dimensions.x < _minSize.x)
                    dimensions.x = _minSize.x;
            }

            _background.dimensions = dimensions;

            if (_controlPostion)
            {
                if (!_isInited)
                {
                    _isInited = true;
                _pos = _background.transform.localPosition;
                }

                // Only growth beyond the minimum width moves the sprite, by 0.005 per unit on
                // tablets and 0.01 otherwise. Example: width 120, minimum 100, phone: the sprite
                // sits 0.2 left of _pos.
                if (dimensions.x > _minSize.x)
                {
                    _background.transform.localPosition =  _pos- new Vector3((dimensions.x - _minSize.x) * ((ScreenUtils.DeviceType == ScreenUtils.TypeOfMobileDevice.Tablet) ? 0.005f : 0.01f), 0.0f, 0.0f);
               }
                else
                {
                    _background.transform.localPosition = _pos;
                }
            }
        }

        #endregion
        void OnDestroy()
        {
            if (_text != null)
            {
                _text.TextSizeChanged -= OnTextSizeChanged;
            }
            // _background is null-checked so teardown still works when no sprite was found.
            GSLayoutV2 layoutV2 = _background != null ? _background.GetComponent<GSLayoutV2>() : null;
            if (layoutV2 != null)
            {
                layoutV2.LayoutUpdatedEventHandler -= OnLayoutUpdated;
            }
        }

    
    }


}
