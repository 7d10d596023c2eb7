/*
 * Shows the subscription offer screens, buys month or year subscriptions through the store, and
 * logs analytics for displays, actions and results. Screens are loaded from Resources on first
 * use: one for phones, and a portrait and landscape pair for tablets. On tablets, Update swaps
 * between the pair when the orientation changes. Each Show call first runs LoadUI, which requests
 * prices, saves and hides the status bar, and picks the active screen. A buy click shows a loader
 * and hooks the store's purchase events. Completion or failure unhooks them, and closing clears
 * the active screen and restores the status bar.
 */
using System.Collections.Generic;
using CalroRex.EasyStore;
using JetBrains.Annotations;
using MainScene;
using UnityEngine;
using UnityEngine.UI;

public class SubsScreenController : SingletonMonoBehaviour<SubsScreenController>
{
    private const string _FOLDER = "UI/";
    private const string _PHONE_UI = "SubsPhone";
    private const string _TABLET_UI = "SubsTablet";
    private const string _TABLET_LANDSCAPE_UI = "SubsTabletLand";
    private const string _LOADER = "LoaderPopup";

    [NotNull]
    private const string LAUNCH_1ST_PLACAMENT = "1st_launch";

    private static int _subsScreenCount = -1;
    private PuzzlesStore _store;
    private bool _isLandscape;
    private SubsScreen _phoneScreen;
    private SubsScreen _tabletScreen;
    private SubsScreen _tabletLandScreen;
    private SubsScreen _activeScreen;
    private CanvasScaler _loader;
    private bool _isTablet;
    private MainScene.Processor _processor;
    private bool _wasStatusBar;
    private bool _isStartSubsScreen;
    private string _placement = LAUNCH_1ST_PLACAMENT;

    #region Properties

    /// <summary>
    /// Uses the processor's current screen name when a processor can be found, caching it in
    /// _placement. Otherwise it returns the last cached value, which starts as the first-launch
    /// placement.
    /// </summary>
    private string Placement
    {
        get
        {
            if (_processor == null)
            {
                _processor = FindObjectOfType<Processor>();
            }

            if (_processor != null)
            {
                _placement = _processor.GetScreenNameForTimeEvent();
            }

            return _placement;
        }
    }

    /// <summary>
    /// Stored in PlayerPrefs as 1 or 0, so it persists across sessions. Only ShowStartSubsScreen
    /// sets it.
    /// </summary>
    public static bool IsStartSubsScreenShown
    {
        get
        {
            return PlayerPrefs.GetInt("StartSubsScreenShown", 0) == 1;
        }

        private set
        {
            PlayerPrefs.SetInt("StartSubsScreenShown", value ? 1 : 0);
        }
    }

    /// <summary>
    /// A value of -1 means PlayerPrefs has not been read yet. Each set writes through to
    /// PlayerPrefs.
    /// </summary>
    public static int SubsScreenCount
    {
        get
        {
            if (_subsScreenCount == -1)
            {
                _subsScreenCount = PlayerPrefs.GetInt("times_unlocked_inner", 0);
            }

            return _subsScreenCount;
        }

        set
        {
            _subsScreenCount = value;
            PlayerPrefs.SetInt("times_unlocked_inner", _subsScreenCount);
        }
    }

    /// <summary>
    /// The screen is instantiated and wired to the three button handlers on first access, then
    /// reused.
    /// </summary>
    private SubsScreen PhoneScreen
    {
        get
        {
            if (_phoneScreen == null)
            {
                _phoneScreen = GetUI<SubsScreen>(_PHONE_UI);
                _phoneScreen.Init(OnMonthButtonClick, OnYearButtonClick, OnCloseButtonClick);
            }

            return _phoneScreen;
        }
    }

    private SubsScreen TabletScreen
    {
        get
        {
            if (_tabletScreen == null)
            {
                _tabletScreen = GetUI<SubsScreen>(_TABLET_UI);
                _tabletScreen.Init(OnMonthButtonClick, OnYearButtonClick, OnCloseButtonClick);
            }

            return _tabletScreen;
        }
    }

    private SubsScreen TabletLandScreen
    {
        get
        {
            if (_tabletLandScreen == null)
            {
                _tabletLandScreen = GetUI<SubsScreen>(_TABLET_LANDSCAPE_UI);
                _tabletLandScreen.Init(OnMonthButtonClick, OnYearButtonClick, OnCloseButtonClick);
            }

            return _tabletLandScreen;
        }
    }

    #endregion

    #region Unity methods

    /// <summary>
    /// Prices that arrive after the screen opens are pushed into whichever screen is active.
    /// </summary>
    private void Start()
    {
        _store = PuzzlesStore.Instance;
        _store.ProductsLoaded += StoreOnProductsLoaded;
    }

    /// <summary>
    /// Runs only on tablets while a screen is open. When the orientation no longer matches
    /// _isLandscape, it flips the flag and switches to the other tablet screen. If the old screen
    /// was visible, it reopens the same kind of offer on the new one, then hides the old one.
    /// </summary>
    private void Update()
    {
        if (!_isTablet
           || _activeScreen == null
           || _isLandscape == ScreenUtils.IsLandscape)
        {
            return;
        }
        _isLandscape = !_isLandscape;
        var oldScreen = _activeScreen;
        _activeScreen = _isLandscape ? TabletLandScreen : TabletScreen;
        if (oldScreen.IsActive)
        {
            if (oldScreen.IsStartScreen)
            {
                _activeScreen.ShowStartSubsScreen(_store.GetMonthSubscription());
            }
            else
            {
                _activeScreen.ShowInnerSubsScreen(_store.GetMonthSubscription(), _store.GetYearSubscription());
            }
        }

        oldScreen.Hide();
    }

    /// <summary>
    /// Unhooks from the store so its event stops calling into this destroyed object.
    /// </summary>
    protected override void OnDestroy()
    {
        if (_store != null)
        {
            _store.ProductsLoaded -= StoreOnProductsLoaded;
        }

        base.OnDestroy();
    }

    #endregion

    #region public methods

    /// <summary>
    /// The start flag is set before displaying so that the display event is logged as the launch
    /// variant.
    /// </summary>
    public void ShowStartSubsScreen()
    {
        IsStartSubsScreenShown = true;
        LoadUI();
        _isStartSubsScreen = true;
        _activeScreen.ShowStartSubsScreen(_store.GetMonthSubscription());
        Sub1OptionDisplayedEvent();
        GSTouchManager.IsUnityUI = true;
    }

    public void ShowInnerSubsScreen()
    {
        LoadUI();
        _isStartSubsScreen = false;
        _activeScreen.ShowInnerSubsScreen(_store.GetMonthSubscription(), _store.GetYearSubscription());
        Sub1OptionDisplayedEvent();
        GSTouchManager.IsUnityUI = true;
    }

    #endregion

    private void ShowLoader(bool value)
    {
        if (_loader == null)
        {
            _loader = GetUI<CanvasScaler>(_LOADER);
        }

        _loader.gameObject.SetActive(value);
    }

    /// <summary>
    /// Must run before any Show call reads _activeScreen. On tablets both orientation screens are
    /// created so Update can switch immediately, and the unused one is hidden.
    /// </summary>
    private void LoadUI()
    {
        _store.LoadProducts();
        CheckStatusBar();
        if (ScreenUtils.DeviceType == ScreenUtils.TypeOfMobileDevice.Tablet)
        {
            _isTablet = true;
            var portraitScreen = TabletScreen;
            var landscapeScreen = TabletLandScreen;
            _isLandscape = ScreenUtils.IsLandscape;
            if (ScreenUtils.IsLandscape)
            {
                _activeScreen = landscapeScreen;
                portraitScreen.Hide();
                _isLandscape = true;
            }
            else
            {
                _activeScreen = portraitScreen;
                landscapeScreen.Hide();
            }
        }
        else
        {
            _activeScreen = PhoneScreen;
        }
    }

    /// <summary>
    /// Loads the prefab at "UI/" plus the given name from Resources and instantiates a copy named
    /// after it.
    /// </summary>
    private static T GetUI<T>(string prefabName) where T : Component
    {
        var prefab = Resources.Load<T>(_FOLDER + prefabName);
        var ui = Instantiate(prefab);
        ui.name = prefabName;
        return ui;
    }

    #region events

    /// <summary>
    /// Without a connection, only an alert is shown and nothing is bought or logged. The action
    /// counts as a trial until a completed month purchase sets IsTrialUsed.
    /// </summary>
    private void OnMonthButtonClick()
    {
        if (_store.IsInternetConnection == false)
        {
            PuzzlesNativeUtils.ShowAlert(L.text("no_internet_message"), L.text("pregame_error_ok"));
            return;
        }

        Subscribe();
        _store.BuyMonthSubscription();
        if (PlayerPrefs.GetInt("IsTrialUsed", 0) == 0)
        {
            Sub1OptionAction(AnalyticsSubsScreenAction.trial);
        }
        else
        {
            Sub1OptionAction(AnalyticsSubsScreenAction.month);
        }
    }

    private void OnYearButtonClick()
    {
        if (_store.IsInternetConnection == false)
        {
            PuzzlesNativeUtils.ShowAlert(L.text("no_internet_message"), L.text("pregame_error_ok"));
            return;
        }

        Subscribe();
        _store.BuyYearSubscription();
        Sub1OptionAction(AnalyticsSubsScreenAction.year);
    }

    private void OnCloseButtonClick()
    {
        Sub1OptionAction(AnalyticsSubsScreenAction.close);
        OnScreenClosed();
    }

    /// <summary>
    /// Restores the status bar state saved by CheckStatusBar. With no active screen, Update and
    /// StoreOnProductsLoaded do nothing.
    /// </summary>
    private void OnScreenClosed()
    {
        _activeScreen = null;
        GSTouchManager.IsUnityUI = false;
        TALNOZOPlugin.IsStatusBar = _wasStatusBar;
    }

    /// <summary>
    /// Must run before OnScreenClosed, which restores the value saved here.
    /// </summary>
    private void CheckStatusBar()
    {
        _wasStatusBar = TALNOZOPlugin.IsStatusBar;
        TALNOZOPlugin.IsStatusBar = false;
    }

    /// <summary>
    /// Paired with Unsubscribe, which both the completion and failure handlers call.
    /// </summary>
    private void Subscribe()
    {
        ShowLoader(true);
        _store.PurchaseFailed += OnPurchaseFailed;
        _store.PurchaseComplete += OnPurchaseCompleted;
    }

    private void StoreOnProductsLoaded()
    {
        if (_activeScreen != null)
        {
            _activeScreen.UpdatePrices(_store.GetMonthSubscription(), _store.GetYearSubscription());
        }
    }

    /// <summary>
    /// Logs one result event per subscription product in the list. The month product counts as a
    /// trial the first time and sets IsTrialUsed, and as month after that; any other subscription
    /// counts as year. Placement is the first-launch value for the start screen, otherwise the
    /// processor's screen name.
    /// </summary>
    private void OnPurchaseCompleted(List<ProductInfo> iaps)
    {
        Unsubscribe();
        _activeScreen.Hide();
        for (int index = 0; index < iaps.Count; index++)
        {
            var info = iaps[index];
            if (info.StoreProductType != StoreProductType.Subscription)
            {
                continue;
            }

            string buyedOption;
            if (info.ProductId == "com.calrorex.puzzles.month")
            {
                if (PlayerPrefs.GetInt("IsTrialUsed", 0) == 0)
                {
                    // Launch trial event
                    TALNOZOEvent.create("sub_trial_started")
                            .param<string>("placement", _isStartSubsScreen ? LAUNCH_1ST_PLACAMENT : Placement)
                            .log();
                    buyedOption = "trial";
                    PlayerPrefs.SetInt("IsTrialUsed", 1);
                }
                else
                {
                    buyedOption = "month";
                }
            }
            else
            {
                buyedOption = "year";
            }

            TALNOZOEvent.create("sub_result")
                .param<string>("sub_type", buyedOption)
                .param<string>("response", "success")
                .param<string>("placement", _isStartSubsScreen ? LAUNCH_1ST_PLACAMENT : Placement)
                .log();
        }

        OnScreenClosed();
    }

    /// <summary>
    /// Only removes the loader and the handlers; the screen stays open and nothing is logged.
    /// </summary>
    private void OnPurchaseFailed(EasyStoreErrorMessage errormessage)
    {
        Unsubscribe();
    }

    private void Unsubscribe()
    {
        ShowLoader(false);
        _store.PurchaseFailed -= OnPurchaseFailed;
        _store.PurchaseComplete -= OnPurchaseCompleted;
    }

    #endregion

    /// <summary>
    /// Start screens log the launch event without counting. Inner screens increment the stored
    /// count and log only from the second display: count 1 logs nothing, count 2 logs cnt 2.
    /// </summary>
    void Sub1OptionDisplayedEvent()
    {
        if (_isStartSubsScreen)
        {
            TALNOZOEvent.create("sub_launch_1option_displayed").log();
        }
        else
        {
            var count = SubsScreenCount;
            count++;
            SubsScreenCount = count;
            if (count > 1)
            {
                TALNOZOEvent.create("sub_1option_displayed").param("cnt", count).param<string>("placement", Placement)
                        .log();
            }
        }
    }

    /// <summary>
    /// Reads the count without changing it, so an action carries the same cnt as the latest
    /// display.
    /// </summary>
    void Sub1OptionAction(AnalyticsSubsScreenAction action)
    {
        if (_isStartSubsScreen)
        {
            TALNOZOEvent.create("sub_launch_1option_action")
                    .param("action", action.ToString())
                    .log();
        }
        else
        {
            var count = SubsScreenCount;
            TALNOZOEvent.create("sub_1option_action").param("cnt", count)
                    .param<string>("placement", Placement)
                    .param("action", action.ToString())
                    .log();
        }
    }

    /// <summary>
    /// Member names are sent as the action parameter through ToString, so renaming one changes the
    /// logged value.
    /// </summary>
    private enum AnalyticsSubsScreenAction
    {
        close,
        trial,
        month,
        year
    }
}
