/*
 * Base for popups, where each subclass supplies its own back-button handling.
 */
using UnityEngine;

public abstract class UIPopupBase : MonoBehaviour
{
	public abstract void OnBackButtonPressed();
}
