/*
 * Sends GDPR popup analytics events. Each is built with TALNOZOEvent.create, tagged with an "eu"
 * yes/no parameter taken from _isEu, and sent by log. The class also keeps a running total of app
 * time across runs in PlayerPrefs. Awake marks the session start, losing focus or quitting adds
 * the session's elapsed time to the stored total, and AgreeButtonClick reports the stored total
 * plus the current elapsed time. It must sit on a scene object for Awake and the focus and quit
 * callbacks to run, while the event methods are static and can be called from anywhere.
 */
using UnityEngine;
namespace Gdpr
{
    public class GdprEvents : MonoBehaviour
    {
        public const string CLOSE = "close";
        public const string LEAN_MORE = "lean_more";

        private const string _AD_GDPR_POPUP_OPENED = "ad_gdpr_popup_opened";
        private const string _TIME_FROM_FIRST_START = "time_from_first_start";

        /// <summary>
        /// -1 means "not yet loaded"; the first read of TimeFromStart replaces it with the stored
        /// value, which is 0 if the key is absent.
        /// </summary>
        private static float _timeFromStart = -1;
        /// <summary>
        /// Persisted as an int flag where 1 is true; a missing key reads as false.
        /// </summary>
        private static bool IsGdprOpenedSend
        {
            get { return PlayerPrefs.GetInt(_AD_GDPR_POPUP_OPENED, 0) == 1; }
            set { PlayerPrefs.SetInt(_AD_GDPR_POPUP_OPENED, value ? 1 : 0); }
        }

        private static float TimeFromStart
        {
            get
            {
                if (_timeFromStart < 0)
                {
                    _timeFromStart = PlayerPrefs.GetFloat(_TIME_FROM_FIRST_START);
                    Debug.LogFormat("Get time from start = {0}", _timeFromStart);
                }
                return _timeFromStart;
            }
            // Writes only to PlayerPrefs; the cached field is filled once per run by the getter.
            set
            {
                Debug.LogFormat("Save time from start = {0}", value);
                PlayerPrefs.SetFloat(_TIME_FROM_FIRST_START, value);
            }
        }
        
        private static bool _isEu;
        private static float _startTime;

        private void Awake()
        {
            _startTime = Time.time;
        }

        public static void GdprTermsScreen()
        {
            TALNOZOEvent.create("ad_gdpr_terms_screen_opened")
                .param("eu", _isEu? "yes" : "no")
                .log();
        }
        public static void GdprTermsPopup()
        {
            TALNOZOEvent.create("ad_gdpr_terms_popup_opened")
                .param("eu", _isEu? "yes" : "no")
                .log();
        }
        public static void GdprTermsClosed()
        {
            TALNOZOEvent.create("ad_gdpr_terms_popup_closed")
                .param("eu", _isEu? "yes" : "no")
                .param("button", CLOSE)
                .log();
        }

        public static void GdprOnNewSession()
        {
            TALNOZOEvent.create("ad_gdpr_new_session")
                .param("eu", _isEu? "yes" : "no")
                .log();
        }

        public static void GdprPersonalizeScreen()
        {
            TALNOZOEvent.create("ad_gdpr_personalize_screen_opened")
                .param("eu", _isEu? "yes" : "no")
                .log();
        }
        public static void GdprPersonalizePopup()
        {
            TALNOZOEvent.create("ad_gdpr_personalize_popup_opened")
                .param("eu", _isEu? "yes" : "no")
                .log();
        }
        public static void GdprPersonalizePopupClosed(string button)
        {
            TALNOZOEvent.create("ad_gdpr_personalize_popup_close")
                .param("eu", _isEu? "yes" : "no")
                .param("button", button)
                .log();
        }

        public static void AgreeButtonClick()
        {
            // Stored total plus this session's elapsed time, floored to whole seconds: 30 stored
            // and 12.7 elapsed gives 42.
            var time = Mathf.FloorToInt(Time.time - _startTime + TimeFromStart);
            TALNOZOEvent.create("ad_gdpr_agree_button_click")
                .param("eu", _isEu? "yes" : "no")
                .param("time_1s", time)
                .log();
        }

        private void OnApplicationFocus( bool hasFocus)
        {
            if (!hasFocus)
            {
                Debug.Log("Lost focus");
                // Only losing focus adds time; regaining focus does nothing here.
                TimeFromStart += Time.time - _startTime;
            }
        }

        private void OnApplicationQuit()
        {
            TimeFromStart += Time.time - _startTime;
        }
    }
}
