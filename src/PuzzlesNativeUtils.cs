/*
 * Static alert helpers; the connection-error alert chooses its message by whether the device
 * reports no internet reachability.
 */
using System;
using UnityEngine;

public static class PuzzlesNativeUtils
{
    public static void ShowAlert(String message, String okText)
    {
    }

    public static void ShowConnectionErrorAlert()
    {
        bool notReachable = Application.internetReachability == NetworkReachability.NotReachable;
        TALNOZOPlugin.talnozoAlert1(notReachable ? L.text("no_internet_message") : L.text("some_error_occured"), L.text("pregame_error_ok"));
    }
}
