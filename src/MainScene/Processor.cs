/*
 * Drives the main menu scene as a partial MonoBehaviour that serves as the handler for scenes,
 * buttons, scrolls, view controllers, ads and popups. Awake picks phone or tablet mode, creates
 * the popup manager, starts loading the main content and grows layouts to fit the status bar
 * height. Start then subscribes to the store's purchase events, chooses the device's variants of
 * scroll parameters and popups, registers itself as handler, hides popups and opens the discover
 * tab. It also starts a coroutine that retries product loading every three seconds. Purchase
 * callbacks share _productToBuy to track one in-flight purchase, and helpers close auto-closeable
 * popups and remove the ad banner.
 */
using CalroRex.EasyStore;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace MainScene
{
	public partial class Processor : MonoBehaviour, GSSceneLoader.IHandler, GSButton.IHandler, GSScrollCtrl.IHandler, ViewController.IHandler, AdsManagerOld.IHandler, GSPopupManager.IHandler
	{
        /// <summary>
        /// Phone variant of the scroll settings; Start copies either this or the tablet variant
        /// into _scrollParameters.
        /// </summary>
        [SerializeField]
        ScrollParameters _phoneScrollParameters;

        [SerializeField]
        ScrollParameters _tabletScrollParameters;

        /// <summary>
        /// Chosen in Start: tablets get _tabletScrollParameters, every other device type gets
        /// _phoneScrollParameters.
        /// </summary>
        ScrollParameters _scrollParameters;

		[Header("Loading")]
		[SerializeField]
		GSColorMesh _colorMeshSceneLoader;

		/// <summary>
		/// Tab buttons; Start opens the discover tab by passing _tbtnDiscover.button to
		/// _onClickTabButton, and LoadDaily does the same with _tbtnDaily.
		/// </summary>
		[SerializeField]
		TextButton _tbtnDiscover;
		[SerializeField]
		TextButton _tbtnDaily;
		[SerializeField]
		TextButton _tbtnCategories;
		[SerializeField]
		TextButton _tbtnMyPuzzles;

		[Header("Instantiate pools")]
		[SerializeField]
		GSInstantiatePool _poolFeaturedSection;
		[SerializeField]
		GSInstantiatePool _poolPicturesSection;
		[SerializeField]
		GSInstantiatePool _poolFeaturedItems;
		[SerializeField]
		GSInstantiatePool _poolCollectionsItems;
		[SerializeField]
		GSInstantiatePool _poolPictures;
		[SerializeField]
		GSInstantiatePool _poolPicturesReload;
		[SerializeField]
		GSInstantiatePool _poolDailyGroupHeader;
		[SerializeField]
		GSInstantiatePool _poolDailyEmpty;

		[Header("Popups")]
		[SerializeField]
		GameSettingsPopup _popupGameSettings;
		[SerializeField]
		GameSettingsPopup _popupGameSettingsIphone;
		/// <summary>
		/// Replaced on phones by _subPopupIphone in Start, as with the settings popup.
		/// </summary>
		[SerializeField]
		GameSubscriptionPopup _subPopup;
		[SerializeField]
		GameSubscriptionPopup _subPopupIphone;
		/// <summary>
		/// Shown when a non-subscription purchase begins and hidden when that purchase completes or
		/// fails.
		/// </summary>
		[SerializeField]
		InAppPopup _popupInApp;
		[SerializeField]
		PopoverPopup _popupPopover;
		[SerializeField]
		PreviewPopup _popupPreivew;
		/// <summary>
		/// The product whose purchase is in progress; set only for non-subscription products and
		/// cleared to null on completion or failure, so null means no purchase is being tracked.
		/// </summary>
		ProductInfo _productToBuy;
		/// <summary>
		/// Store singleton fetched in Start; CoLoadProducs ends as soon as this is null.
		/// </summary>
		PuzzlesStore _store;

		[SerializeField]
		ViewController _vcDiscover;
		[SerializeField]
		ViewController _vcFilter;
		[SerializeField]
		ViewController _vcCollection;
		[SerializeField]
		ViewController _vcDailyList;
		[SerializeField]
		ViewController _vcDailyContent;
		[SerializeField]
		ViewController _vcCategories;
		[SerializeField]
		ViewController _vcCategoryContent;
		[SerializeField]
		ViewController _vcCategoryCollection;
		[SerializeField]
		ViewController _vcMyPuzzles;
        [SerializeField]
		TextButton _tbtnDailyToday;

		/// <summary>
		/// Created in Awake and given this processor as root in Start; its popups list is scanned
		/// by the auto-close helpers.
		/// </summary>
		GSPopupManager _popupManager = null;

		// ****** pictures
		EBRIPictures _pictures = new EBRIPictures();

		// ****** main discover
		[Header("Main Discover")]
		[SerializeField]
		GSScrollCtrl _scrollMainDiscover;
		[SerializeField]
		ViewControllerTitle _vcTitleMainDiscover;
		[SerializeField]
		LoadingCtrl _loadingMainDiscover;
		[SerializeField]
		RetryCtrl _failedMainDiscover;
		/// <summary>
		/// Given the main content load request in Awake, before Start runs.
		/// </summary>
		GameUtils.LoadObject _loMain = new GameUtils.LoadObject();

		// ****** daily
		[Header("Daily")]
		[SerializeField]
		GSScrollCtrl _scrollDaily;
		[SerializeField]
		ViewControllerTitle _vcTitleDaily;
		[SerializeField]
		LoadingCtrl _loadingDaily;
		[SerializeField]
		RetryCtrl _failedDaily;
		GameUtils.LoadObject _loDaily = new GameUtils.LoadObject();

		int _activeDailyMonth = 0;
		bool _wasDailyTomorrowScrolled = false;
		[SerializeField]
		GSUIText _dailyTomorrowText;
		
		// ****** daily content
		[SerializeField]
		GSScrollCtrl _scrollDailyContent;
		[SerializeField]
		LoadingCtrl _loadingDailyContent;
		[SerializeField]
		RetryCtrl _failedDailyContent;
		[SerializeField]
		DailyContentHeader _dailyContentHeader;
        [SerializeField]
        Transform _trTopLeft;
        [SerializeField]
        Transform _trBottomRight;

		// ****** layouts
		[Header("Layouts")]
		[SerializeField]
		GSLayoutV2 _layoutRoot;
		[SerializeField]
		GSLayoutV2 _layoutRootInApp;
		[SerializeField]
		GSLayoutV2 _layoutRootGameSettings;
		[SerializeField]
		GSLayoutV2 _layoutRootSubsctiption;
		[SerializeField]
		GSLayoutV2 _layoutRootSubsctiptionIphone;
		[SerializeField]
		GSLayoutV2 _layoutRootPopover;
		[SerializeField]
		GSLayoutV2 _layoutRootPreview;
		[SerializeField]
		GSLayoutV2 _layoutGameSettingsIPhone;
		[SerializeField]
		GSLayoutV2[] _layoutCategoriesWidth;
		[SerializeField]
		GSLayoutV2[] _layoutFooterSpaces;

        // Common things
        [SerializeField]
        GameObject _rootDiscover;
        [SerializeField]
        GameObject _rootDailyEmpty;
        [SerializeField]
        GameObject _rootDaily;
        [SerializeField]
        GameObject _rootCategoriesEmpty;
        [SerializeField]
        GameObject _rootCategories;
        [SerializeField]
        GameObject _rootMyPuzzles;

        float _spaceLeftRight = 0f;
        string _iapId;
		// ****** main filter
		[Header("Main Filter")]
		[SerializeField]
		GSScrollCtrl _scrollFilter;
		int _activeFilterId = 0;

		// ****** main collection
		[Header("Main Collection")]
		[SerializeField]
		GSScrollCtrl _scrollCollection;
		[SerializeField]
		GSScrollCtrl _scrollCategoryCollection;
		[SerializeField]
		CollectionHeader _collectionHeader;
        [SerializeField]
        CollectionHeader _collectionCategoryHeader;
		int _activeCollectionId = 0;
		bool _autoCategoryChooseCollections;
		bool _isActiveCollectionCategory = false;
		TALNOZOCollections.Collection _activeCollection = null;
		TALNOZOCollections _collections = new TALNOZOCollections();

		[SerializeField]
		GameObject _loadingCollection;
		[SerializeField]
		RetryCtrl _failedCollection;

		[SerializeField]
		GameObject _loadingCategoryCollection;
		[SerializeField]
		RetryCtrl _failedCategoryCollection;
		// ****** categories
		[Header("Categories")]
		[SerializeField]
		LoadingCtrl _loadingCategories;
		[SerializeField]
		RetryCtrl _failedCategories;
		[SerializeField]
		GSScrollCtrl _scrollCategories;
		[SerializeField]
		ViewControllerTitle _vcTitleCategories;
		[SerializeField]
		GSScrollCtrl _scrollCategoryContent;
		[SerializeField]
		LoadingCtrl _loadingCategoryContent;
		[SerializeField]
		RetryCtrl _failedCategoryContent;
		int _activeCategory = 0;
		GameUtils.LoadObject _loCategory = new GameUtils.LoadObject();

		/// <summary>
		/// Status bar height divided by 100, set in Awake; a raw height of 72 gives 0.72.
		/// </summary>
		float _statusBarHeight;
		/// <summary>
		/// Each entry receives the normalized status bar height as its default height in Awake.
		/// </summary>
		[SerializeField]
		GSLayoutV2[] _statusBar;
		[SerializeField]
		GSLayoutV2 _footer;
		[SerializeField]
		GameObject _androidBackgroundDelete;

        [Header("TabsCtrl")]
        [SerializeField]
		TabsCtrl _myPuzzles_tabsCtrl;
		[SerializeField]
		TextButton _tbtnMyPuzzles_MyPuzzles;
		[SerializeField]
		TextButton _tbtnMyPuzzles_Collections;
		[SerializeField]
		TextButton _tbtnMyPuzzles_InProgress;
		[SerializeField]
		TextButton _btnDeleteCancel;
		[SerializeField]
		GameObject _gobjControlsRight;
		[SerializeField]
		GameObject _gobjDeleteCtrls;
		[SerializeField]
		GSButton _btnDelete1;
		[SerializeField]
		GSButton _btnDelete2;
		[SerializeField]
		GSButton _btnPhoto;
		/// <summary>
		/// Start writes to indexes 0 to 6 and, on phones, 7, so the array must hold at least 7
		/// entries (8 on phones); index 5 alone may be left null.
		/// </summary>
		[SerializeField]
		GSButton[] _btnMore;

		[SerializeField]
		GSScrollCtrl _scrollMyPuzzles;
		[SerializeField]
		RetryCtrl _ctrlEmptyMyPuzzles;
		[SerializeField]
		GSScrollCtrl _scrollMyCollections;
		[SerializeField]
		RetryCtrl _ctrlEmptyMyCollections;
		[SerializeField]
		GSScrollCtrl _scrollInProgress;
		[SerializeField]
		RetryCtrl _ctrlEmptyInProgress;

		[Header("Daily Header")]
		[SerializeField]
		TextButton _btnMonthUGUI;

		[Header("Animator popup daily header")]
		[SerializeField]
		Animator _dailyList;

		[Header("Popup")]
		[SerializeField]
		GameObject _androidDailyHeaderEditBackground;

		[SerializeField]
		Animator _animDeletePuzzle;
		[SerializeField]
		Animator _animPreview;
        [SerializeField]
        Animator _animStart;

        [SerializeField]
        Transform _iphoneXAbSpaceHeader;
        [SerializeField]
        Transform _iphoneXAbSpaceFooter;

        [SerializeField]
		GameObject _adBanner;
		[SerializeField]
		GameObject _debugCanvas;

		[SerializeField]
		Animator _androidMorePopup;

		/// <summary>
		/// Each entry's height is increased in Awake by its parent's height plus the status bar
		/// offset.
		/// </summary>
		[SerializeField]
		List<GSLayoutV2> _statusBarOverflow;
		/// <summary>
		/// Each entry gets the raw, unnormalized status bar height as extraTop in Awake.
		/// </summary>
		[SerializeField]
		List<GSLayoutV2> _topLines;

        GameUtils.LoadObject _loCollection = new GameUtils.LoadObject();

        /// <summary>
        /// True for every device type other than Tablet; Awake sets it before Start and CheckBanner
        /// read it.
        /// </summary>
        bool _isPhone;
        int _frameCounter;
        bool _shouldDeleteBanner;
        /// <summary>
        /// Rewarded ad placement checked in Start to decide whether a rewarded ad must be cached.
        /// </summary>
        const string DISCOVER_UNLOCK_PALCEMENT = "discover_unlock";
        static int counter;
        public bool _forse;
        /// <summary>
        /// Set by CoDeleteBanner once the banner object has been destroyed.
        /// </summary>
        bool _isBannerDestroyed;
        public TALNOZOInProgress.Item _save;
        GSButton _lastButton;
        public float saveProgress;
        public EBRIPictures.Picture mysteryipicture;
        public GSButton mysteryBtn;
        int stuff;
        bool _shouldShowCategoryContent;
        /// <summary>
        /// Null check of _animDeletePuzzle, cached once in Start.
        /// </summary>
        bool _isAnimDeletePuzzleNotNull;
        static PopoverPopup.DelegateCloseBackground hf;
        bool _editMode = true;
        List<Dictionary<string, object>> _previousEditSelected = new List<Dictionary<string, object>>();
        public List<Dictionary<string, object>> _editSelected = new List<Dictionary<string, object>>();
        /// <summary>
        /// A single 0.1 second wait object kept in a field so it can be reused.
        /// </summary>
        WaitForSeconds _tick = new WaitForSeconds(0.1f);
        TALNOZOInProgress _saves = new TALNOZOInProgress();
        float timeToLoad = 3f;
        string str = string.Empty;
        string str2 = string.Empty;
        Color col = new Color(1f, 1f, 1f, 1f);

        /// <summary>
        /// Runs before Start, so the device type, popup manager and status bar sizes are ready when
        /// Start reads them.
        /// </summary>
        void Awake()
        {
            _isPhone = ScreenUtils.DeviceType != ScreenUtils.TypeOfMobileDevice.Tablet;

            GameUtils.initializeApplication();

            _popupManager = GSPopupManager.createPopupManager();

            // Main content loading starts here, ahead of Start, so it is already under way when
            // the discover tab opens.
            _loMain.load(TALNOZOPlugin.talnozoContentLoadMain());

            TALNOZOPlugin.talnozoSetActiveScreen("discover");
            AdsManagerOld.allowUpdateNative = true;


            var height = ApplicationChrome.GetStatusBarHeight();
			// Normalizes the height to layout units: a height of 72 becomes 0.72, which the loops
			// below use.
			float normalizedHeight = height / 100f;
            _statusBarHeight = normalizedHeight;
            foreach (var statusBarItem in _statusBar)
			{
				statusBarItem.dHeight.defaultValue = normalizedHeight;
                // Both collection scrolls get the normalized height plus 0.03 as top padding; each
                // pass writes the same value, and with an empty _statusBar array they keep their
                // serialized padding.
                _scrollCollection.GetComponent<GSLayoutV2>().extraTop = statusBarItem.dHeight.defaultValue+ 0.03f;
                _scrollCategoryCollection.GetComponent<GSLayoutV2>().extraTop = statusBarItem.dHeight.defaultValue + 0.03f;
            }

            foreach (var item in _statusBarOverflow)
			{
				// Uses +=, so the serialized height is kept and extended: with a parent height of
				// 1.0 and a normalized height of 0.72, an item grows by 1.75.
				item.dHeight.defaultValue += item.transform.parent.GetComponent<GSLayoutV2>().dHeight.defaultValue + normalizedHeight+.03f;
			}

            foreach (var topItem in _topLines)
			{
				// Unlike the items above, these use the raw height rather than the normalized one.
				topItem.extraTop = height;
			}

			// A zero height marks the status bar as Hidden; any other height leaves the current
			// state unchanged.
			ApplicationChrome.statusBarState = height == 0 ? ApplicationChrome.States.Hidden : ApplicationChrome.statusBarState;

            // The daily popup is only initialized when its animator is assigned.
            if (_dailyList != null){
                _dailyList.GetComponent<DailyPopupUgui>().Initialize(this);
            }
        }

        void Start()
        {
            // The purchase handlers are subscribed here and removed again in OnDestroy, so the
            // store, a singleton, keeps no reference to this scene object after the scene unloads.
            _store = SingletonMonoBehaviour<PuzzlesStore>.Instance;

            // All three handlers go on the same store instance that CoLoadProducs polls.
            _store.PurchaseBegan += EasyStoreOnPurchaseBegan;
            _store.PurchaseFailed += EasyStoreOnPurchaseFailed;
            _store.PurchaseComplete += EasyStoreOnPurchaseComplete;

			_isAnimDeletePuzzleNotNull = _animDeletePuzzle != null;

            // Same device split as _isPhone: only Tablet counts as a tablet.
            _scrollParameters = ScreenUtils.DeviceType == ScreenUtils.TypeOfMobileDevice.Tablet ? _tabletScrollParameters : _phoneScrollParameters;

            // The A/B group must be initialized before the IsSubsGroup and SubsGroup checks below
            // read it.
            PuzzlesAbSubscriptionManager.InitAbGroup();

			// Caches a rewarded ad only for subscription-group users who have not bought a
			// subscription, still see ads, and have no rewarded ad ready yet.
			if (PuzzlesAbSubscriptionManager.IsSubsGroup && !PuzzlesAbSubscriptionManager.IsSubsBought && !AdsManagerOld.adsRemoved && !AdsManagerOld.shared.rewardedReady(DISCOVER_UNLOCK_PALCEMENT))
			{
				AdsManagerOld.shared.rewardedCache();
			}

			// One-shot flag: it is reset to 0 before the event is logged, so one setting of the
			// flag yields one event.
			if (PlayerPrefs.GetInt("IsNeedToSendEvent_app_opened_byLocal") == 1)
			{
				PlayerPrefs.SetInt("IsNeedToSendEvent_app_opened_byLocal", 0);
				TALNOZOEvent.create("app_opened_byLocal").log();
			}

			// The popover canvas is scaled to 2048x1920 when the device type string is anything
			// other than "phone", and to 1080x1920 for phones.
			if (GameUtils.GetDeviceType() != "phone")
			{
				var canvasScaler = GameObject.Find("popover_canvas_android_phone").gameObject.GetComponent<CanvasScaler>();
				canvasScaler.referenceResolution = new Vector2(2048, 1920);
			}
			else
            {
				var canvasScaler = GameObject.Find("popover_canvas_android_phone").gameObject.GetComponent<CanvasScaler>();
				canvasScaler.referenceResolution = new Vector2(1080, 1920);
			}

			GameUtils.applicationEntered();

            TALNOZOPlugin.IsStatusBar = true;

            // The root must be set before reTransform below builds the popup layout.
            _popupManager.root = this;

            GSSceneLoader.sceneLoaded(this);

            _scrollMainDiscover.handler = this;
            _scrollCategories.handler = this;
            _scrollDaily.handler = this;

            // Placement tags for the retry and empty-state controls; the two collection screens
            // share "collectionStore".
            _failedMainDiscover.event_placement = "discover";
            _failedDaily.event_placement = "daily";
            _failedDailyContent.event_placement = "daily";
            _failedCollection.event_placement = "collectionStore";
            _failedCategoryCollection.event_placement = "collectionStore";
            _failedCategories.event_placement = "categories";
            _failedCategoryContent.event_placement = "categories";
            _ctrlEmptyMyPuzzles.event_placement = "myPuzzles";
            _ctrlEmptyMyCollections.event_placement = "myCollection";
            _ctrlEmptyInProgress.event_placement = "myInProgress";

            _popupManager.reTransform(true, GSPopupManager.ReTransformType.Create);

            // Both settings and both subscription variants are hidden before the phone swap below,
            // so the unused variant stays hidden.
            _popupGameSettings.gameObject.SetActive(false);
            _popupGameSettingsIphone.gameObject.SetActive(false);
            _subPopup.gameObject.SetActive(false);
            _subPopupIphone.gameObject.SetActive(false);

            if (_isPhone)
            {
                // Because isAndroid is true here, CheckBanner(true) is called, which starts banner
                // removal if a banner exists.
                bool isAndroid = false;

                isAndroid = true;

                if (!AdsManagerOld.shared.canShowPlacement() || AdsManagerOld.adsRemoved || isAndroid)
                {
                    CheckBanner(isAndroid);
                }
                else
                {
                    FindObjectOfType<GSBanner>().Initialize();
                }

                // From here on, phone builds reach the iPhone settings and subscription popups
                // through the shared fields.
                _popupGameSettings = _popupGameSettingsIphone;
                _subPopup = _subPopupIphone;
            }

            _popupInApp.gameObject.SetActive(false);
            _popupPopover.gameObject.SetActive(false);
            _popupPreivew.gameObject.SetActive(false);

            _vcDiscover.isPresented = true;
            _vcFilter.gameObject.SetActive(false);
            _vcCollection.gameObject.SetActive(false);
            _vcDailyList.isPresented = false;
            _vcDailyContent.isPresented = GameUtils.device(true, true);
            _vcDailyContent.gameObject.SetActive(GameUtils.device(true, true));
            _vcCategories.isPresented = true;
            _vcCategoryContent.isPresented = GameUtils.device(true, false);
            _vcCategoryContent.gameObject.SetActive(GameUtils.device(true, false));
            _vcCategoryCollection.gameObject.SetActive(false);
            _vcMyPuzzles.isPresented = true;

            _vcDiscover.handler = this;
            _vcFilter.handler = this;
            _vcCollection.handler = this;
            _vcDailyList.handler = this;
            _vcDailyContent.handler = this;
            _vcCategories.handler = this;
            _vcCategoryContent.handler = this;
            _vcCategoryCollection.handler = this;
            _vcMyPuzzles.handler = this;

            _vcDiscover.SetTitle(L.text("discover_title"), false);
            _vcCategories.SetTitle(L.text("tab_categories"), false);
            _vcDailyList.SetTitle(L.text("daily_title"), false);
			// The daily list is presented and active only on tablets.
			_vcDailyList.isPresented = !_isPhone;
			_vcDailyList.gameObject.SetActive(!_isPhone);

            _processLoadings();
            _myPuzzles_tabsCtrl.build();

            // collection
            _scrollCollection.handler = this;

			_scrollCategoryCollection.handler = this;

            if (!PuzzlesAbSubscriptionManager.IsSubsBought)
            {
                // The discover tab interstitial is requested unless a subscription has been
                // bought.
                AdsManagerOld.shared.placementShow("tab_discover", AdsManagerOld.PlacementInterstitial);
            }

            // Opens the discover tab last, after every handler and view controller has been set
            // up.
            _onClickTabButton(_tbtnDiscover.button);

			// Tags each more button with the screen name that is reported as event_from.
			_btnMore[0].values = new Dictionary<string, object>() { { "event_from", "category" } };
			_btnMore[1].values = new Dictionary<string, object>() { { "event_from", "myPuzzles" } };
			_btnMore[2].values = new Dictionary<string, object>() { { "event_from", "filter" } };
			_btnMore[3].values = new Dictionary<string, object>() { { "event_from", "category" } };
			_btnMore[4].values = new Dictionary<string, object>() { { "event_from", "discover" } };
			if (_btnMore[5] != null)
			{
				_btnMore[5].values = new Dictionary<string, object>() { { "event_from", "daily" } };
			}
			_btnMore[6].values = new Dictionary<string, object>() { { "event_from", "daily" } };
			if (_isPhone)
			{
				_btnMore[7].values = new Dictionary<string, object>() { { "event_from", "category" } };
			}

			// The start subscription screen is shown once, only to the two-screen A/B group.
			if (PuzzlesAbSubscriptionManager.SubsGroup == AbSubscribtionKey.ab_subs_2screens && !SubsScreenController.IsStartSubsScreenShown)
			{
				SingletonMonoBehaviour<SubsScreenController>.Instance.ShowStartSubsScreen();
			}

            if (PuzzlesAbSubscriptionManager.IsSubsGroup)
            {
                // Subscription state changes are watched only for users in a subscription group.
                PuzzlesAbSubscriptionManager.SubsStateChanged += OnSubsStateChanged;
            }
            if (_debugCanvas != null)
            {
                _debugCanvas.SetActive(false);
            }

            Application.targetFrameRate = 60;
            StartCoroutine(CoLoadProducs());
        }

        /// <summary>
        /// Polls every 3 seconds for as long as the object lives; LoadProducts is called only while
        /// some products are missing, and the loop ends when _store is null.
        /// </summary>
        IEnumerator CoLoadProducs()
        {
            while (true)
            {
                if (_store == null)
                {
                    yield break;
                }
                if (!_store.IsAllProductsLoaded)
                {
                    _store.LoadProducts();
                }
                yield return new WaitForSeconds(3);
            }
        }

        #region IAP

        /// <summary>
        /// Records a non-subscription product as the purchase in progress and shows the in-app
        /// popup; subscriptions are ignored.
        /// </summary>
        void InstanceOnPurchaseBegan(ProductInfo productInfo)
        {
            if (productInfo.StoreProductType != StoreProductType.Subscription)
            {
                _productToBuy = productInfo;
                _popupInApp.Show();
            }
        }

        /// <summary>
        /// Subscribed in Start; subscriptions are skipped, so only one-off products are tracked and
        /// get the in-app popup.
        /// </summary>
        void EasyStoreOnPurchaseBegan(ProductInfo productInfo)
        {
            if (productInfo.StoreProductType != StoreProductType.Subscription)
            {
                _productToBuy = productInfo;
                _popupInApp.Show();
            }
        }

        /// <summary>
        /// Acts only when the completed list contains the tracked product; it logs the purchase,
        /// hides the popup and clears the tracking field.
        /// </summary>
        void EasyStoreOnPurchaseComplete(List<ProductInfo> iaps)
        {
            if (iaps.Contains(_productToBuy))
            {
                // The product's default price is logged under the "count" parameter.
                TALNOZOEvent.create("iap_content").param<string>("iapid", _productToBuy.ProductId).param<string>("count", _productToBuy.DefaultPrice).param<string>("type", _productToBuy.GameProductType).log();
                _popupInApp.Hide();
                _productToBuy = null;
                // When either collection header is visible, the price buttons and call-to-action
                // buttons of both collection screens are hidden.
                if (
                    (_collectionHeader != null && _collectionHeader.gameObject.activeInHierarchy) ||
                    (_collectionCategoryHeader != null && _collectionCategoryHeader.gameObject.activeInHierarchy)
                    )
                {
                    _collectionHeader.btnPrice.gameObject.SetActive(false);
                    _collectionCategoryHeader.btnPrice.gameObject.SetActive(false);
                    _vcCategoryCollection.btnCTA.gameObject.SetActive(false);
                    _vcCollection.btnCTA.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// A failure is logged with the product id when a purchase is tracked, otherwise without
        /// it; only a tracked failure hides the popup.
        /// </summary>
        void EasyStoreOnPurchaseFailed(EasyStoreErrorMessage errormessage)
        {
            if (_productToBuy != null)
            {
                TALNOZOEvent.create("iap_failed").param<string>("iapid", _productToBuy.ProductId).log();
                _productToBuy = null;
                _popupInApp.Hide();
            }
            else
            {
                TALNOZOEvent.create("iap_failed").log();
            }
        }

        #endregion

        /// <summary>
        /// Hides both collection price buttons when the user becomes subscribed; a change to
        /// unsubscribed does nothing.
        /// </summary>
        void OnSubsStateChanged(bool isSubs)
        {
            if (isSubs)
            {
                _collectionHeader.btnPrice.gameObject.SetActive(false);
                _collectionCategoryHeader.btnPrice.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Returns true when every open popup is this processor or one of the four auto-closeable
        /// popups, and also when none is open; for example [this, _popupPopover] gives true, [this,
        /// _popupInApp] gives false.
        /// </summary>
        bool _isActiveAutoCloseablePopup()
        {
            foreach (GSPopupManager.IHandler p in _popupManager.popups)
            {
                if (p == this ||
					p == _popupGameSettings ||
					p == _popupPopover ||
					p == _popupPreivew ||
                    p == _subPopup)
                {
                    continue;
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Closes only the four auto-closeable popups; unlike the check above, the processor itself
        /// is left open.
        /// </summary>
        void _autoClosePopups()
        {
            // Iterates over a copy, so the loop is unaffected if popupClose changes the manager's
            // list.
            List<GSPopupManager.IHandler> list = new List<GSPopupManager.IHandler>();
            list.AddRange(_popupManager.popups);

            foreach (GSPopupManager.IHandler p in list)
            {
				if (p == _popupGameSettings ||
					p == _popupPopover ||
					p == _popupPreivew ||
                    p == _subPopup)
                {
                    _popupManager.popupClose(p, false);
                }
			}
        }

        /// <summary>
        /// Stops the banner's layout from changing its rect, shrinks the footer by the banner's
        /// 1.55 units, re-lays it out, then destroys the banner; with no banner it only yields one
        /// frame.
        /// </summary>
        IEnumerator CoDeleteBanner()
		{
			if(_adBanner != null)
			{
				_adBanner.GetComponent<GSLayoutV2>().changeRect = false;
				_footer.dHeight.defaultValue -= 1.55f;
				_footer.layoutChilds();
				Destroy(_adBanner);
				_isBannerDestroyed = true;
			}

			yield return null;
		}

		/// <summary>
		/// Does nothing on tablets; on phones it removes the banner when placements can't show, ads
		/// are removed, or isAndroid is true.
		/// </summary>
		public void CheckBanner(bool isAndroid = false)
		{
			if (!_isPhone)
			{
				return;
			}

			if (!AdsManagerOld.shared.canShowPlacement() || AdsManagerOld.adsRemoved || isAndroid)
			{
				// Unity's overloaded null check makes a destroyed banner compare equal to null, so
				// later calls skip the removal.
				if (_adBanner != null)
				{
					StartCoroutine(CoDeleteBanner());
					AdsManagerOld.updateBannerVisible(false, true, false);
				}
			}
		}

		// ****** support
		#region daily
		private bool shouldWaitForDaily = false;



        /// <summary>
        /// Waits one frame, sets shouldWaitForDaily and then opens the daily tab through the same
        /// click path as the tab button.
        /// </summary>
        IEnumerator LoadDaily()
        {
            yield return null;

            shouldWaitForDaily = true;
            _onClickTabButton(_tbtnDaily.button);
        }
		#endregion

        #region Move to activities

        Transform _dailyChild = null;
		#endregion
	}
}
