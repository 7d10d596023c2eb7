using UnityEngine;

/// <summary>
/// The Android system bars around the app: the status bar state, dimmed navigation, and the status
/// bar height in pixels (24 dp, none while hidden).
/// </summary>
public class ApplicationChrome
{
    public enum States
    {
        Unknown,
        Visible,
        VisibleOverContent,
        TranslucentOverContent,
        Hidden
    }

    public static bool dimmed { get; set; }

    public static States statusBarState { get; set; }

    public static int GetStatusBarHeight()
    {
        if (statusBarState == States.Hidden)
        {
            return 0;
        }
        return Mathf.RoundToInt(24f * Screen.dpi / 160f);
    }
}
