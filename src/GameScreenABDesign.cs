/*
 * Holds serialized references to a game screen's layouts, buttons and objects, and changes their
 * state when its public methods are called. SetControlsAnimationState interpolates the controls
 * panel's width or height between collapsed and expanded sizes, lays the deck out again and
 * rescales the hide sprite. The other methods recolor the edges button, destroy the banner or
 * deactivate the listed objects.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

public class GameScreenABDesign : MonoBehaviour
{
	[SerializeField]
	public GSLayoutV2 lScrollPlace;

	[SerializeField]
	public GSLayoutV2 lWorkPlace;

	[SerializeField]
	public GSLayoutV2 _line;

	[SerializeField]
	private GSLayoutV2 lControls;

	[SerializeField]
	public GSLayoutV2 layoutDeck;

	[SerializeField]
	public GSLayoutV2 layoutBanner;

	[SerializeField]
	private tk2dBaseSprite spHide;

	[SerializeField]
	private bool _isControlsH;

	[SerializeField]
	private GameObject[] _gobToHide;

	[SerializeField]
	public GSButton btnHideCtrls;

    [FormerlySerializedAs("btnEdges")]
    [SerializeField]
    public TextButton edgesButton;
    [FormerlySerializedAs("btnMoveIn")]
    [SerializeField]
    public TextButton moveInButton;
    [FormerlySerializedAs("btnMoveOut")]
    [SerializeField]
    public TextButton moveOutButton;

	[SerializeField]
	public GSLayoutV2[] iphoneSEVertlines;

	[SerializeField]
	public GSLayoutV2[] iphoneSEHorislines;

	private bool _isPreview;

	/// <summary>
	/// Lerp clamps state to 0..1; for example, at state 0.5 in horizontal non-iPhone mode the width
	/// becomes 0.52 + 0.5 * 6.28 = 3.66.
	/// </summary>
	public void SetControlsAnimationState(float state, bool isIphone)
	{
		if (lControls != null)
		{
			if (_isControlsH)
			{
				if (isIphone)
				{
					if (_line != null)
					{
						lControls.dWidth.defaultValue = Mathf.Lerp(1f, _line.cwidth - 0.14f, state);
					}
				}
				else
				{
					lControls.dWidth.defaultValue = Mathf.Lerp(0.52f, 6.8f, state);
				}
			}
			else
			{
				lControls.dHeight.defaultValue = Mathf.Lerp(0.52f, 4.76f, state);
			}
			layoutDeck.layoutChilds(layoutDeck.cwidth, layoutDeck.cheight);
			// The value passed runs from -1 at state 0 to 1 at state 1, and is not clamped.
			spHide.scale = GSUtils.vec3x(spHide.scale, state * 2f - 1f);
		}
	}

    public void OnUpdateEdges(bool isBorders)
    {
        // Green when borders are on and grey when off; the pressed color is the same at half
        // alpha.
        edgesButton.colorUnPressed = (isBorders ? new Color(44f / 255f, 199f / 255f, 113f / 255f, 1f) : new Color(160f / 255f, 160f / 255f, 160f / 255f, 1f));
        edgesButton.colorPressed = (isBorders ? new Color(44f / 255f, 199f / 255f, 113f / 255f, 0.5f) : new Color(160f / 255f, 160f / 255f, 160f / 255f, 0.5f));
        edgesButton.button.refreshPressed();
    }

    public void DestroyBanner()
    {
        UnityEngine.Object.Destroy(layoutBanner.gameObject);
    }

	public void HideCompleted()
	{
		if (_gobToHide != null)
		{
			foreach (GameObject gob in _gobToHide)
			{
				if (gob != null)
				{
					gob.SetActive(value: false);
				}
			}
		}
	}
}
