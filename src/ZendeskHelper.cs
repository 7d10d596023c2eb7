/*
 * Calls two static methods of an Android Java plugin class, creating a new `AndroidJavaClass` for
 * each call and disposing it afterwards. `Instance` is created on first use.
 */
using UnityEngine;

/// <summary>
/// The player's support tickets, through the native Zendesk plugin.
/// </summary>
public class ZendeskHelper
{
    private static ZendeskHelper _instance;

    public static ZendeskHelper Instance
    {
        get { return _instance ?? (_instance = new ZendeskHelper()); }
    }

    public void OpenUserTickets()
    {
        using (var native = new AndroidJavaClass("com.calrorex.zendesk.unity.ZendeskPlugin"))
        {
            native.CallStatic("ShowUserTickets");
        }
    }

    public int GetUnreadUserTickets()
    {
        using (var native = new AndroidJavaClass("com.calrorex.zendesk.unity.ZendeskPlugin"))
        {
            return native.CallStatic<int>("GetUnreadUserTickets");
        }
    }
}
