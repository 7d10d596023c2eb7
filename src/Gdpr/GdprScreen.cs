/*
 * Drives a consent screen that shows either a splash icon or one of two message pages, chosen by
 * the index passed to Show. Init stores the accept and hyperlink callbacks, and the button and
 * link handlers forward to them, so Init must run before any click. Each page picks its own fixed
 * set of link targets and resolves its localized message by key. On the first page shown, that
 * work is deferred to the end of the frame by a coroutine, and later shows run it at once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/*
This code is partially using for support EU regulation about users personal data processing
 */
namespace Gdpr
{
    public class GdprScreen : MonoBehaviour
    {
        private const string _TERMS_LINK        = "https://publisher.example/terms";
        private const string _PRIVACY_LINK      = "https://publisher.example/privacy";
        private const string _ADS_NETW_LINK     = "https://publisher.example/privacy#appendix_a";
        private const string _POPUP_1_LINK      = "popup_1";
        private const string _POPUP_2_LINK      = "popup_2";

        private const string _gdpr_1_screen_title   = "gdpr_title_page1";
        private const string _gdpr_1_screen_message = "gdpr_text_page1";
        private const string _gdpr_1_screen_hint    = "gdpr_page1_hint";

        private const string _gdpr_2_screen_title   = "gdpr_title_page2";
        private const string _gdpr_2_screen_message = "gdpr_text_page2";
        private const string _gdpr_2_screen_hint    = "gdpr_page2_hint";

        [SerializeField]
        private RectTransform _icon;

        [SerializeField]
        private int _longPhoneBackYOffset = 97;

        /// <summary>
        /// Set only by the deferred first pass and shared by both pages, so once either page has
        /// been shown, the other page also initializes immediately.
        /// </summary>
        private bool     _isFirstInited;
        private Action   _acceptButtonCallback;
        private Action<string> _hyperlinkCallback;

        private float _messageTextLineSize = -1;

        public bool IsInited { get; private set; }
        public bool IsPopup { get { return false; } }

        public void Init(Action acceptCallback, Action<string> hyperlinkCallback)
        {
            // Repeated calls keep the first callbacks and only write a log line.
            if (IsInited)
            {
                Debug.Log("GDPR INITED");
                return;
            }
            IsInited = true;
            _acceptButtonCallback = acceptCallback;
            _hyperlinkCallback = hyperlinkCallback;
        }

        public void OnAcceptButtonClick()
        {
            // Invoking the delegate throws NullReferenceException if Init has not supplied a
            // callback.
            _acceptButtonCallback();
        }

        public void OnLinkClick(string link)
        {
            _hyperlinkCallback(link);
        }

        private void ShowSplash(bool value)
        {
            _icon.gameObject.SetActive(value);
        }

        private void ShowFirstScreen()
        {
            ShowSplash(false);
            var links = new[] { _TERMS_LINK, _PRIVACY_LINK, _POPUP_1_LINK };
            // The first show waits one frame before building its text.
            if (_isFirstInited)
            {
                InitHyperlinks(_gdpr_1_screen_message, links);
            }
            else
            {
                StartCoroutine(InitFirst(_gdpr_1_screen_message, links));
            }
        }

        private IEnumerator InitFirst(string key, string[] links)
        {
            // Yields until the end of the current frame before marking the screen initialized and
            // building the page.
            yield return new WaitForEndOfFrame();
            _isFirstInited = true;
            InitHyperlinks(key, links);
        }

        private void InitHyperlinks(string key, string[] links)
        {
            var msg = L.textArabianFixed(key);
            // Only for the Arabic localization: GdprHelper may rewrite msg through ref and return
            // link positions, and the link list is then rebuilt from the rewritten text.
            if (GameUtils.app_localization == "ar")
            {
                var linkPairs = GdprHelper.AnalizeArabian(ref msg, links);
                links = GdprHelper.GetLinks(msg, linkPairs);
            }
        }
        private IEnumerator RebuildRects()
        {
            yield return new WaitForEndOfFrame();
        }

        public void ShowSecondScreen()
        {
            ShowSplash(false);
            var links = new[] { _ADS_NETW_LINK, _POPUP_2_LINK };
            if (_isFirstInited)
            {
                InitHyperlinks(_gdpr_2_screen_message, links);
            }
            else
            {
                StartCoroutine(InitFirst(_gdpr_2_screen_message, links));
            }
        }

        public void Show(int currentScreen, bool isPopupActive = false)
        {
            // Activation must come before the page methods, because Unity cannot start a coroutine
            // on an inactive GameObject.
            if (!gameObject.activeSelf)
            {
                Debug.Log("GDPR SHOW " + currentScreen);
                gameObject.SetActive(true);
            }
            // Any index other than 0, 1 or 2 only activates the object and leaves its content as
            // it is.
            switch (currentScreen)
            {
                case 0: ShowSplash(true); break;
                case 1: ShowFirstScreen(); break;
                case 2: ShowSecondScreen(); break;
            }
        }

        public void Hide()
        {
            // Deactivating also stops running coroutines, so a pending first pass is dropped and
            // _isFirstInited stays false until the next show.
            gameObject.SetActive(false);
        }
    }
}
