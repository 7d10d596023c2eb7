/*
 * Opens the user's support tickets through the shared helper instance, for example from a button.
 */
using UnityEngine;

public class GuiZendeskTickets : MonoBehaviour {

	public void OpenZendeskTickets()
	{
		ZendeskHelper.Instance.OpenUserTickets();
	}

}
