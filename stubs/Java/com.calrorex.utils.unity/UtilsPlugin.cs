// Stand-in for the studio's Java utils plugin com.calrorex.utils.unity.UtilsPlugin, which
// EasyUtilsAndroid calls (Android and Google Play do not run here): there is no store app to rate
// the game in and no cross-promotion campaign, so neither dialog is shown.
using UnityEngine;

namespace com.calrorex.utils.unity
{
    public class UtilsPlugin
    {
        static bool s_logs;

        public static void EasyUtilsInit(string unityObject, bool logs) => s_logs = logs;

        public static bool EasyUtilsShowRateDialog(int delayMilliseconds) => NotShown("rate dialog: no store app to rate in");

        public static bool EasyUtilsShowCrossPromo() => NotShown("cross promo: no campaign");

        static bool NotShown(string why)
        {
            if (s_logs) Debug.Log("UtilsPlugin: " + why);
            return false;
        }
    }
}
