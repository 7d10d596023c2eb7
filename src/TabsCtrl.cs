/*
 * Lays out a row of tab buttons across a background strip and recolors them to show which one is
 * selected. build measures the button text and may switch phones to smaller fonts. It then places
 * each button in a third-width slot and sizes the touch boxes and the underline objects in _lines,
 * which it hides. setSelected shows the chosen button's line and records its title. On non-iPhone
 * devices, Update and UpdateTabControls pin the first and third buttons a quarter of the camera
 * width from centre, and build reads textSize, so button text must be set before it runs.
 */
using UnityEngine;

/**************************************************
 *
 * TabsCtrl
 *
 *************************************************/
public class TabsCtrl : MonoBehaviour {
	[SerializeField] public tk2dSlicedSprite slicedBack;
	[SerializeField] public TextButton[] buttons;
	[SerializeField] public GSColorMesh[]         splitters;

	[SerializeField] public tk2dSlicedSprite sliced1Left;
	[SerializeField] public tk2dSlicedSprite sliced1Middle;
	[SerializeField] public tk2dSlicedSprite sliced1Right;
	[SerializeField] public UnityEngine.Color  colorSelected = Color.white;
	[SerializeField] public UnityEngine.Color  colorDefault = Color.white;
	[SerializeField] public Font font28;
	[SerializeField] public Font font32;
	[SerializeField] public GameObject[] _lines;
	[System.NonSerialized] public float         ctrlWidth;
    
	[System.NonSerialized] public TextButton selectedButton;
	[System.NonSerialized] public string      selectedTitle = string.Empty;

	float _mwidth;
	tk2dCamera _camera;

	float _additive_x = 0.8f;
	/// <summary>
	/// _additive_x is the padding added to each text width: 0.8 on tablets and 0 on other devices,
	/// but any non-iPhone overrides both with 3.55.
	/// </summary>
	public void build() {
		_camera = GameObject.FindObjectOfType<tk2dCamera>();
		_additive_x = ( ScreenUtils.DeviceType == ScreenUtils.TypeOfMobileDevice.Tablet ? 0.8f : 0.0f );

		if( ! GameUtils.isIphone ) {
			_additive_x = 3.55f;
		}

		colorDefault  = Color.grey;
		colorSelected = new Color(44.0f / 255.0f, 199.0f / 255.0f, 0.50222224f);

		float additive_width = 0;
		float maxTextWidth = 0;

		// Finds the widest padded label: additive_width keeps its padded width and maxTextWidth
		// that button's raw width, e.g. labels 2.0 and 3.0 with 3.55 padding give 6.55 and 3.0.
		for( int i = 0; i < buttons.Length; i++ ) {
			float width = buttons[i].textSize.x + _additive_x;
			if( width > additive_width) {
				maxTextWidth = buttons[i].textSize.x;
				additive_width = width;
			}
		}

		if( ScreenUtils.DeviceType != ScreenUtils.TypeOfMobileDevice.Tablet ) {

			// font 32 - текст слишком длинный и его нужно сжать до 28
			if( maxTextWidth > 3.5 ) {
				for( int i = 0; i < buttons.Length; i++ ) {
					if( font32 != null ) {
						buttons[i].GetComponent<GSUIText>().font_x2 = font32;
						buttons[i].GetComponent<GSUIText>().RebuildMesh();
					}
				}
			}


			// After the font32 pass, the widths are measured again from textSize without padding,
			// and only if the widest still exceeds 3.5 do all buttons switch to font28; a null
			// font leaves the buttons unchanged.
			maxTextWidth = 0;
			for( int i = 0; i < buttons.Length; i++ ) {
				float width = buttons[i].textSize.x;
				if( width > maxTextWidth) {
					maxTextWidth = buttons[i].textSize.x;
				}
			}

			if( maxTextWidth > 3.5 ) {
				for( int i = 0; i < buttons.Length; i++ ) {
					if( font28 != null ) {
						buttons[i].GetComponent<GSUIText>().font_x2 = font28;
						buttons[i].GetComponent<GSUIText>().RebuildMesh();
					}
				}
			}
		}

		// The text term is multiplied by zero, so _mwidth equals the widest padded width.
		_mwidth = additive_width + maxTextWidth * 0.0f;
		float totalWidth = additive_width*buttons.Length;

		// ctrlWidth keeps the padded width times the button count, measured before the fixed
		// layout below replaces totalWidth.
		ctrlWidth = totalWidth;
		selectedTitle = string.Empty;

		// Both branches replace the measured widths with a fixed layout. Tablets span
		// Screen.width/100 units, so 2048 px gives 20.48 and slots of about 6.83. Other devices
		// use 10.8 units, slots of 3.6 and a 1022.4-pixel background.
		if ( ScreenUtils.DeviceType == ScreenUtils.TypeOfMobileDevice.Tablet ) {
			slicedBack.dimensions = new Vector2( Screen.width, slicedBack.dimensions.y );

			totalWidth = Screen.width/ 100.0f;
			additive_width =  _mwidth = totalWidth/3;
		} else {
			slicedBack.dimensions = new Vector2(1022.4f, slicedBack.dimensions.y );

			totalWidth = Screen.width/ 100.0f;
			totalWidth = 10.8f;
			additive_width =  _mwidth = totalWidth/3;
		}

		// Buttons are laid out left to right from -totalWidth/2, each centred in its slot; with 10.8
		// units the centres are -3.6, 0 and 3.6. Right-to-left mirrors the x.
		float x = -totalWidth*0.5f;
		for( int i = 0; i < buttons.Length; i++ ) {
			buttons[i].transform.localPosition = new Vector3( GSUtils.rightToLeft? -(x + additive_width*0.5f) : x + additive_width*0.5f, 0, -0.02f );

			// Touch width is always a third of totalWidth, so the layout assumes three tabs; height
			// converts sprite pixels to units at 0.01.
			buttons[i].GetComponent<GSTouchPerformer>().boxSize = new Vector2( (totalWidth/3), slicedBack.dimensions.y*0.01f );
			

			x += additive_width;
		}

		// All selection highlights start hidden; setSelected hides them again before choosing.
		sliced1Left.gameObject.SetActive(false);
		sliced1Middle.gameObject.SetActive(false);
		sliced1Right.gameObject.SetActive(false);

		// Lines get _mwidth divided by this scale, e.g. a 3.6 slot gives line widths of 3.6 on
		// iPhone and 4.0 elsewhere.
		float scale = GameUtils.isIphone ? 1f : 0.9f;

		foreach( GameObject item in _lines ) {
			item.GetComponent<GSLayoutV2>().dWidth.defaultValue = _mwidth/scale;
			item.SetActive(false);
		}

		// Only the first line's parent is laid out again; the null checks skip this for an empty
		// array or an unassigned first entry.
		if( _lines.Length > 0 && _lines[0] != null && _lines[0].transform != null ) {
			_lines[0].transform.parent.GetComponent<GSLayoutV2>().layoutChilds();
		}
	}

	/// <summary>
	/// Fetched here so Update has the camera even if build is never called.
	/// </summary>
	void Awake() {
		_camera = GameObject.FindObjectOfType<tk2dCamera>();
	}
	
	// Update is called once per frame
	void Update () {
		// Puts buttons 0 and 2 a quarter of the camera's screen width left and right of centre,
		// swapped for right-to-left. This needs at least three buttons and, repeated every frame,
		// overrides the positions build gave those two.
		if( !GameUtils.isIphone ) {
			buttons[0].transform.localPosition = new Vector3( GSUtils.rightToLeft? _camera.ScreenExtents.width/4 : -(_camera.ScreenExtents.width/4), 0, -0.02f );
			buttons[2].transform.localPosition = new Vector3( GSUtils.rightToLeft? -(_camera.ScreenExtents.width/4) : _camera.ScreenExtents.width/4, 0, -0.02f );
		}
	}
	
	/// <summary>
	/// Same repositioning as Update, for callers that want it applied at once.
	/// </summary>
	public void UpdateTabControls() {
		if( !GameUtils.isIphone ) {
			buttons[0].transform.localPosition = new Vector3( GSUtils.rightToLeft? _camera.ScreenExtents.width/4 : -(_camera.ScreenExtents.width/4), 0, -0.02f );
			buttons[2].transform.localPosition = new Vector3( GSUtils.rightToLeft? -(_camera.ScreenExtents.width/4) : _camera.ScreenExtents.width/4, 0, -0.02f );
		}
	}

	/// <summary>
	/// Buttons are compared by reference, so null or a button outside the array leaves all buttons
	/// in default colors, with an empty title and no visible line. Each button index also indexes
	/// _lines, so _lines needs at least as many entries as buttons.
	/// </summary>
	public void setSelected(TextButton sbutton) {
		sliced1Left.gameObject.SetActive(false);
		sliced1Middle.gameObject.SetActive(false);
		sliced1Right.gameObject.SetActive(false);

		selectedTitle = string.Empty;
		selectedButton = null;

		for( int i = 0; i < buttons.Length; i++ ) {
			_lines[i].SetActive(false);
			TextButton button = buttons[i];
			if( button == sbutton ) {
				button.uiText.color = colorSelected;
				button.colorUnPressed = colorSelected;
				// The pressed color is the selected color passed through GameUtils.colora with
				// 0.5.
				button.colorPressed = GameUtils.colora(colorSelected, 0.5f);

				tk2dSlicedSprite needEnable = null;
				if( i == 0 ) {
					needEnable = GSUtils.rightToLeft? sliced1Right : sliced1Left;
				} else if( i == buttons.Length - 1 ) {
					needEnable = GSUtils.rightToLeft? sliced1Left : sliced1Right;
				} else {
					needEnable = sliced1Middle;
				}

				selectedTitle = button.text;
				selectedButton = button;

				_lines[i].SetActive(true);
			} else {
				button.uiText.color = colorDefault;
				button.colorUnPressed = colorDefault;
				button.colorPressed = GameUtils.colora(colorDefault, 0.5f);
			}
		}
	}

	public void setOpacityForParts( float a ) {
	}
}
