/*
 * Forwards rate-dialog and cross-promotion requests to static methods of a Java plugin class.
 * InitUtils must run first: it creates the class handle the other methods call through and sets
 * IsInited.
 */
using System;
using UnityEngine;

namespace CalroRex.Utils
{
    /// <summary>
    /// Android interface to the native utils plugin (rate dialog, cross promotion).
    /// </summary>
    public class EasyUtilsAndroid : MonoBehaviour, IEasyUtils
    {
        public event Action<EasyAppState> AppStateChanged;
        public event Action<EasySessionState> SessionStateChanged;
        public event Action<CrossPromoState> CrossPromoStateChanged;

        private AndroidJavaClass _native;

        public bool IsInited { get; private set; }

        public void InitUtils(bool isLogEnabled)
        {
            _native = new AndroidJavaClass("com.calrorex.utils.unity.UtilsPlugin");
            // Sends this object's name, so the plugin can address replies to it, along with
            // whether the plugin should log.
            _native.CallStatic("EasyUtilsInit", name, isLogEnabled);
            IsInited = true;
        }

        public bool ShowRateDialog(int delayMilliseconds)
        {
            // The delay is passed through unchanged in milliseconds, and the returned bool is the
            // plugin's own answer.
            return _native.CallStatic<bool>("EasyUtilsShowRateDialog", delayMilliseconds);
        }

        public bool ShowCrossPromo()
        {
            return _native.CallStatic<bool>("EasyUtilsShowCrossPromo");
        }
    }
}
