using UnityEngine;

/// <summary>
/// Hooks the consent splash calls: before its screen shows, and once consent is given and the
/// native core is started.
/// </summary>
public static class GameController
{
    public static void PreGdprInit()
    {
        Debug.Log("[GameController] waiting for consent");
    }

    public static void AfterGdprInit()
    {
        Debug.Log("[GameController] consent given, core started");
    }
}
