// Stand-in for the app's Android Java class com.calrorex.puzzles.Helper, reached through
// AndroidJavaClass (Android does not run here).
using UnityEngine;

namespace com.calrorex.puzzles
{
    public class Helper
    {
        static string _appScreen;

        public static readonly Helper instance = new Helper();

        public bool coreInitialized { get; private set; }

        // The device the host plays is a phone.
        public static string GetDeviceTypeStatic() => "phone";

        // The screen the app is on, kept for the crash and analytics reports.
        public static void SetAppScreen(string screenName)
        {
            if (screenName == _appScreen) return;
            _appScreen = screenName;
            Debug.Log("Helper: app screen " + screenName);
        }

        public static void CallZendesk() => Debug.Log("Helper: opens the help center (Zendesk)");

        // Starts the app's native services once the user has answered the consent screen.
        public void InitializeCore()
        {
            if (coreInitialized) return;
            coreInitialized = true;
            Debug.Log("Helper: core initialized");
        }
    }
}
