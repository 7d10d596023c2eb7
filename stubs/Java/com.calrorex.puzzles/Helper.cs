// Stand-in for the app's Android Java class com.calrorex.puzzles.Helper, reached through
// AndroidJavaClass (Android does not run here).
using System;
using UnityEngine;

namespace com.calrorex.puzzles
{
    public class Helper
    {
        static string _appScreen;

        public static readonly Helper instance = new Helper();

        public bool coreInitialized { get; private set; }

        // "phone" unless the device setting PUZZLES_DEVICE names another type (e.g. "tablet").
        public static string GetDeviceTypeStatic()
        {
            string device = Environment.GetEnvironmentVariable("PUZZLES_DEVICE");
            return string.IsNullOrWhiteSpace(device) ? "phone" : device.Trim().ToLowerInvariant();
        }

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
