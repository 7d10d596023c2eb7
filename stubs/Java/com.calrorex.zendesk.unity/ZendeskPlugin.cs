// Stand-in for the studio's Java Zendesk plugin com.calrorex.zendesk.unity.ZendeskPlugin, which
// ZendeskHelper calls (Android and the Zendesk service are not available here): the player has no
// support tickets, and the ticket list cannot open.
using UnityEngine;

namespace com.calrorex.zendesk.unity
{
    public class ZendeskPlugin
    {
        public static void ShowUserTickets() => Debug.Log("ZendeskPlugin: ticket list not shown, support service unavailable");

        public static int GetUnreadUserTickets() => 0;
    }
}
