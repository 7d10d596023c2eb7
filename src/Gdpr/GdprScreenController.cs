/*
 * Drives the GDPR consent screens and then hands off to the main scene. Awake runs pre-GDPR game
 * setup and hides the status bar. Start picks the phone, tablet or tablet-landscape GdprScreen,
 * shows page 0 and feeds the TwoPages type into OnGdprTypeReceived, which goes straight on to
 * LoadMainScene. Loading calls InitializeCore on the Android helper's static instance, runs
 * GameController.AfterGdprInit, then polls briefly for the subscription AB group before loading
 * the main scene. CurrentScreen (1 for terms, 2 for personalize) is shared by the accept flow, the
 * tablet rotation handling in Update and the focus handler that re-sends screen-opened events.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using System;

namespace Gdpr
{
    public class GdprScreenController : MonoBehaviour
    {
        [SerializeField] private GdprScreen _gdprPhone;
        [SerializeField] private GdprScreen _gdprTablet;
        [SerializeField] private GdprScreen _gdprTabletLandscape;

        private bool _isLandscape;
        private bool _isTablet;
        private bool _isGdprInited;

        private GdprHelper.GdprType _gdprType;
        private GdprScreen _active;
        private const string SUB_TEST = "subs_test";
        private string _ABValue;

        private bool _isGdprAccepted;

        private bool _isInited;
        private float timeToLoad = 0.1f;
        private DateTime _backgroundTime;
        public bool IsFirstScreenAccepted { get; private set; }
        public int CurrentScreen { get; private set; }

        private void Awake()
        {
            GameController.PreGdprInit();
            _isInited = true;
            _backgroundTime = DateTime.UtcNow;
            ApplicationChrome.dimmed = false;
            ApplicationChrome.statusBarState = ApplicationChrome.States.Hidden;
        }

        private void Start()
        {
            InitUI();
            _active.Show(0);
            Screen.fullScreen = false;
            OnGdprTypeReceived(GdprHelper.GdprType.TwoPages.ToString());
        }

        private void OnGdprTypeReceived(string message)
        {
            // _gdprType starts as None, so only the first received type is used; later calls
            // return here.
            if (_gdprType != GdprHelper.GdprType.None)
                return;
            try
            {
                // Enum.Parse throws on text that names no GdprType; that case falls back to
                // TwoPages and logs an error.
                _gdprType = (GdprHelper.GdprType)Enum.Parse(typeof(GdprHelper.GdprType), message);
            }
            catch (Exception)
            {
                _gdprType = GdprHelper.GdprType.TwoPages;
                Debug.LogErrorFormat("[Gdpr] wrong gdpr type = {0}", message);
            }
            // A parsed "None" stops here without loading anything.
            if (_gdprType == GdprHelper.GdprType.None)
                return;
            ShowGdpr();
        }

        private void ShowGdpr()
        {
            LoadMainScene();
        }

        private void ShowSecondScreen()
        {
            CurrentScreen = 2;
            _active.Show(2);
            GdprEvents.GdprPersonalizeScreen();
        }

        private void InitUI()
        {
            if (_isGdprInited)
            {
                Debug.Log("GDPR INITED");
                return;
            }

            _isGdprInited = true;

            _isTablet = ScreenUtils.DeviceType == ScreenUtils.TypeOfMobileDevice.Tablet;
            if (_isTablet)
            {
                Debug.Log("GDPR Tablet");
                _isLandscape = ScreenUtils.IsLandscape;
                if (_isLandscape)
                {
                    _active = _gdprTabletLandscape;
                    _gdprTablet.Hide();
                    _gdprPhone.Hide();
                }
                else
                {
                    _active = _gdprTablet;
                    _gdprTabletLandscape.Hide();
                    _gdprPhone.Hide();
                }
            }
            else
            {
                Debug.Log("GDPR phone");
                _active = _gdprPhone;
                _gdprTabletLandscape.Hide();
                _gdprTablet.Hide();
            }
            // Only the chosen screen is initialised here; the other tablet layout is initialised
            // lazily in Update when the device rotates.
            _active.Init(OnAcceptButtonClick, OnLinkClick);
        }

        private void ActivateGdprScreen()
        {
            Debug.Log("GDPR ActivateGdprScreen");
            _active.Show(1);
            CurrentScreen = 1;
            GdprEvents.GdprTermsScreen();
        }
        
        private void Update()
        {
            if (_isGdprInited)
            {
                // Only tablets swap layouts; phones keep one screen whatever the orientation.
                if (_isTablet && _isLandscape != ScreenUtils.IsLandscape)
                {
                    _isLandscape = !_isLandscape;

                    var prev = _active;
                    _active = _isLandscape ? _gdprTabletLandscape : _gdprTablet;

                    if (!_active.IsInited)
                        _active.Init(OnAcceptButtonClick, OnLinkClick);

                    // The new layout is shown at the same page and popup state before the previous
                    // one is hidden, so the current page survives a rotation.
                    _active.Show(CurrentScreen, prev.IsPopup);
                    prev.Hide();
                }
            }
        }

        private void OnLinkClick(string link)
        {
        }

        private void OnAcceptButtonClick()
        {
            // With TwoPages the first accept only sets IsFirstScreenAccepted and moves to page 2.
            // The second accept, or the first one with OnePage, records consent, logs the agree
            // event and loads the main scene.
            if (IsFirstScreenAccepted || _gdprType == GdprHelper.GdprType.OnePage)
            {
                GdprHelper.AcceptGdpr();
                GdprEvents.AgreeButtonClick();
                _active.Show(0);
                CurrentScreen = 0;
                _isGdprAccepted = true;
                LoadMainScene();
            }
            else
            {
                IsFirstScreenAccepted = true;
                ShowSecondScreen();
            }

        }
        
        private void LoadMainScene()
        {
            StartCoroutine(InitCoreAndLoadMainScene());
        }

        private IEnumerator InitCoreAndLoadMainScene()
        {
            // Defers the native call and the scene load by one frame from the caller.
            yield return null;
            using (AndroidJavaClass androidJavaClass = new AndroidJavaClass("com.calrorex.puzzles.Helper"))
            {
                var helperInstance = androidJavaClass.GetStatic<AndroidJavaObject>("instance");
                helperInstance.Call("InitializeCore");
            }
            GameController.AfterGdprInit();
            StartCoroutine(LoadMainSceneRoutine());
        }

        private IEnumerator LoadMainSceneRoutine()
        {
            var timer = 0f;
            var strGroups = Enum.GetNames(typeof(AbSubscribtionKey));
            // Polls the AB group every frame until it names an AbSubscribtionKey value or
            // timeToLoad (0.1 s) of frame time has passed.
            while (timer < timeToLoad)
            {
                _ABValue = AdsManagerOld.shared.getABGroup(SUB_TEST);
                timer += Time.deltaTime;
                if (!string.IsNullOrEmpty(_ABValue) && strGroups.Contains(_ABValue))
                    break;
                yield return null;
            }
            // When consent was not just given, tops the wait up to 0.1 s in total: 0.03 s spent
            // polling waits another 0.07 s.
            if ((timer < 0.5f) && (!_isGdprAccepted))
                yield return new WaitForSeconds(0.1f - timer);
            SceneManager.LoadScene("2_MainScene");
        }

        private void OnApplicationFocus(bool hasFocus)
        {
            if (!hasFocus)
            {
                _backgroundTime = DateTime.UtcNow;
                return;
            }

            // Screen-opened events are sent again only after more than 10 s in the background; 15
            // s away on page 2 re-logs the personalize screen.
            var delta = DateTime.UtcNow - _backgroundTime;
            if (delta.TotalSeconds > 10)
            {
                if (CurrentScreen == 1)
                {
                    GdprEvents.GdprTermsScreen();
                }
                else if (CurrentScreen == 2)
                {
                    GdprEvents.GdprPersonalizeScreen();
                }
            }
        }
    }
}
