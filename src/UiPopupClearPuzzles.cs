/*
 * Confirmation popup. Confirming plays a tap sound, has the processor clear its elements and
 * closes the "clear_popup" popup. Back plays a tap and closes without clearing.
 */
using UnityEngine;
using UnityEngine.UI;

public class UiPopupClearPuzzles : UIPopupBase
{
	[SerializeField] private GameScreen.Processor _processor;

	void Awake()
	{
		if (_processor == null) _processor = FindObjectOfType<GameScreen.Processor>();
	}

	public void OnButtonPressed()
	{
		GSUtils.PlaySound("tap");
		_processor.ClearElements();
		OnCloseButtonPressed();
	}

	public void OnCloseButtonPressed()
	{
		_processor.ClosePopup("clear_popup");
	}

	public override void OnBackButtonPressed()
	{
		GSUtils.PlaySound("tap");
		OnCloseButtonPressed();
	}
}
