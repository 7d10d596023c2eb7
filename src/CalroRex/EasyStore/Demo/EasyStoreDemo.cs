/*
 * Demo MonoBehaviour that wires UI buttons to an EasyStoreController backed by EasyStoreAndroid
 * and turns purchase results into a saved player profile. Start sets up the UI and log capture
 * first, then loads the JSON config from Resources and initializes the store. After that, the
 * buttons request product loads, purchases, restores or a native purchase screen. Store events all
 * funnel into AddIap, which changes coins or flags on the profile and writes it to PlayerPrefs
 * through the property setter. Every Unity log message is mirrored into LogText, and StatusText is
 * refreshed after each change.
 */
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using CalroRex.EasyStore;
using CalroRex.EasyStore.EasyStoreMock;

namespace CalroRex.EasyStore.Demo
{
    /// <summary>
    /// Plain data saved as JSON under the PlayerPrefs key "PlayerProfile"; JsonUtility maps these
    /// public fields by name.
    /// </summary>
    [System.Serializable]
    public class PlayerProfile
    {
        public int Coins;
        public bool NoAds;
        public bool Content;
    }


    public class EasyStoreDemo : MonoBehaviour
    {
        /// <summary>
        /// Cached profile, loaded lazily on the first read of PlayerProfile.
        /// </summary>
        private PlayerProfile _playerProfile;

        #region PlayerProfile

        public PlayerProfile PlayerProfile
        {
            // Reads PlayerPrefs only once; after that the cached object is returned, so edits made
            // through the getter stay in memory until the setter runs.
            get
            {
                if (_playerProfile == null)
                {
                    var playerProfileJson = PlayerPrefs.GetString("PlayerProfile");
                    // A missing key or empty value starts a fresh profile with 0 coins and both
                    // flags false.
                    if (string.IsNullOrEmpty(playerProfileJson))
                    {
                        _playerProfile = new PlayerProfile();
                    }
                    else
                    {
                        _playerProfile = JsonUtility.FromJson<PlayerProfile>(playerProfileJson);
                    }
                }
                return _playerProfile;
            }
            // Replaces the cache and saves it at once; assigning the property to itself is how
            // callers persist edits.
            set
            {
                _playerProfile = value;
                string playerProfileJson = JsonUtility.ToJson(_playerProfile);
                PlayerPrefs.SetString("PlayerProfile", playerProfileJson);
            }
        }

        #endregion

        /// <summary>
        /// Resource name of the product config, loaded from Resources/Configs/IAPs as a TextAsset.
        /// </summary>
        private const string CONFIG_NAME = "IAPs";
        private EasyStoreController _easyStore;

        [SerializeField]
        private StoreConfigData _configData;

        public Text LogText;
        public Text StatusText;
        public Button LoadProducts;
        public Button ConsumButton;
        public Button NonConsumButton;
        public Button SubscrButton;
        public Button RestoreButton;
        public Button ClearButton;

        public Button OpenPurchaseScreenButton;

        private EasyStoreInitParams _initParams;

        const string androidAppKey = "YOUR_GOOGLE_PLAY_LICENSE_KEY";

        private void Start()
        {
            // Clears the subscription flag in memory on every launch, without saving, so Content
            // becomes true again only when a subscription reaches AddIap.
            PlayerProfile.Content = false;

            // UI goes first so log capture is already hooked while the store initializes, and
            // StatusText exists before UpdateStatus is called.
            InitUI();
            InitStore();
        }

        private void OnDestroy()
        {
            // Application.logMessageReceived is a static event, so the handler must be removed or
            // it would keep writing to this destroyed component.
            Application.logMessageReceived -= ApplicationOnLogMessageReceived;
        }

        private void InitUI()
        {
            Application.logMessageReceived += ApplicationOnLogMessageReceived;

            // Runs before InitStore, while _easyStore is still null, so it shows Inited as false.
            UpdateStatus();

            LoadProducts.onClick.AddListener(OnLoadProducts);
            ConsumButton.onClick.AddListener(OnConsumButton);
            NonConsumButton.onClick.AddListener(OnNonConsumButton);
            SubscrButton.onClick.AddListener(OnSubscrButton);
            RestoreButton.onClick.AddListener(OnRestoreButton);
            ClearButton.onClick.AddListener(OnClearButton);

            OpenPurchaseScreenButton.onClick.AddListener(OnOpenPurchaseScreenButton);
        }

        /// <summary>
        /// Appends each log entry to _log and redraws LogText. Stack traces are added only for
        /// errors and exceptions, and a blank line separates entries. The text keeps growing until
        /// the Clear button resets it.
        /// </summary>
        private void ApplicationOnLogMessageReceived(string condition, string stacktrace, LogType type)
        {
            _log.AppendFormat("type: {0} condition: {1}\r\n", type, condition);
            if (type == LogType.Exception || type == LogType.Error)
            {
                _log.AppendLine(stacktrace);
            }
            _log.AppendLine();

            LogText.text = _log.ToString();
        }

        private void InitStore()
        {
            // The config must load before the controller is built, because the controller
            // constructor throws on null config.
            _configData = LoadConfig();

            // The Android store is added as a component on this GameObject, which lets its native
            // callbacks reach it through the object's name.
            ICalroRexStore store = gameObject.AddComponent<EasyStoreAndroid>();

            _easyStore = new EasyStoreController(store, _configData);

            // Handlers are attached before Init so no store event raised during or after
            // initialization is missed.
            _easyStore.LoadProductsResult += EasyStoreOnLoadProductsResult;
            _easyStore.PurchaseComplete += EasyStoreOnPurchaseComplete;
            _easyStore.PurchaseFailed += EasyStoreOnPurchaseFailed;
            _easyStore.RestoreComplete += EasyStoreOnRestoreComplete;
            _easyStore.RestoreFailed += EasyStoreOnRestoreFailed;
            _easyStore.TransactionsUpdated += EasyStoreOnTransactionsUpdated;
            _easyStore.PurchaseScreenUIEvent += EasyStoreOnPurchaseScreenUiEvent;


            _initParams = new EasyStoreInitParams();
            _initParams.logs = true;
            _initParams.alerts = true;
            _initParams.appKey = androidAppKey;


            // Init only registers product ids with the native plugin; product details are fetched
            // later, when the Load Products button calls LoadProducts.
            _easyStore.Init(_initParams);

            UpdateStatus();
        }

        private void EasyStoreOnPurchaseScreenUiEvent(EasyUIEvent uievent)
        {
            Debug.LogFormat("Purchase screen ui event: {0}", uievent);
        }

        /// <summary>
        /// Transactions reported by the store are replayed with isRestore true, so items already
        /// owned set their flags but grant no coins.
        /// </summary>
        private void EasyStoreOnTransactionsUpdated(System.Collections.Generic.List<ProductInfo> iaps)
        {
            for (var i = 0; i < iaps.Count; i++)
            {
                var iap = iaps[i];

                AddIap(iap, true);
            }
        }


        private void EasyStoreOnRestoreFailed(EasyStoreErrorMessage errormessage)
        {

        }

        /// <summary>
        /// Restored items are treated like updated transactions: flags are set again, coins are
        /// not.
        /// </summary>
        private void EasyStoreOnRestoreComplete(System.Collections.Generic.List<ProductInfo> iaps)
        {
            for (var i = 0; i < iaps.Count; i++)
            {
                var iap = iaps[i];

                AddIap(iap, true);
            }
        }

        private void EasyStoreOnPurchaseFailed(EasyStoreErrorMessage errormessage)
        {

        }

        /// <summary>
        /// Only new purchases pass isRestore false, which is the one path that adds coins.
        /// </summary>
        private void EasyStoreOnPurchaseComplete(System.Collections.Generic.List<ProductInfo> iaps)
        {
            for (var i = 0; i < iaps.Count; i++)
            {
                var iap = iaps[i];

                AddIap(iap, false);
            }
        }

        private void EasyStoreOnLoadProductsResult(bool success, EasyStoreErrorMessage errormessage)
        {
            UpdateStatus();
        }

        /// <summary>
        /// Applies one product to the profile by its store type. A consumable adds ProductAmount
        /// coins, but only for a fresh purchase. A non-consumable sets NoAds, and a subscription
        /// sets Content. Repeated flag sets are harmless, but every consumable purchase adds coins
        /// again, for example two purchases of 100 give 200. Any other type value throws.
        /// </summary>
        private void AddIap(ProductInfo iap, bool isRestore)
        {
            switch (iap.StoreProductType)
            {
                case StoreProductType.Consumable:
                    if (!isRestore)
                    {
                        PlayerProfile.Coins += iap.ProductAmount;
                        // Self-assignment runs the setter, which serializes the profile and writes
                        // it to PlayerPrefs.
                        PlayerProfile = PlayerProfile;
                        UpdateStatus();
                    }
                    break;
                case StoreProductType.NonConsumable:
                    PlayerProfile.NoAds = true;
                    PlayerProfile = PlayerProfile;
                    UpdateStatus();
                    break;
                case StoreProductType.Subscription:
                    PlayerProfile.Content = true;
                    PlayerProfile = PlayerProfile;
                    UpdateStatus();
                    break;
                default:
                    throw new System.ArgumentOutOfRangeException();
            }
        }


        private StringBuilder _log = new StringBuilder();

        private void UpdateStatus()
        {
            // Short-circuits keep IsAllProductsLoaded from being read before the controller exists
            // or is initialized.
            var isInited = _easyStore != null && _easyStore.IsInited;
            var isProductsLoaded = isInited && _easyStore.IsAllProductsLoaded;
            StatusText.text = string.Format("Inited: {0}\r\nProductsLoaded: {1}\r\nCoins: {2}\r\n NoAds: {3}\r\n Content: {4}", isInited, isProductsLoaded, PlayerProfile.Coins, PlayerProfile.NoAds, PlayerProfile.Content);
        }


        private StoreConfigData LoadConfig()
        {
            // Resources.Load expects the asset at Resources/Configs/IAPs; its text is parsed with
            // JsonUtility into StoreConfigData.
            var configAsset = Resources.Load<TextAsset>(string.Format("Configs/{0}", CONFIG_NAME));
            var result = JsonUtility.FromJson<StoreConfigData>(configAsset.text);

            return result;
        }


        #region ui callbacks

        private void OnLoadProducts()
        {
            _easyStore.LoadProducts();
        }

        /// <summary>
        /// Buys the first consumable in config order; the result arrives later through
        /// PurchaseComplete or PurchaseFailed, not from this call.
        /// </summary>
        private void OnConsumButton()
        {
            var iap = _easyStore.GetProductByStoreType(StoreProductType.Consumable).FirstOrDefault();
            if (iap == null)
            {
                Debug.Log("no consumable product in config");
                return;
            }

            _easyStore.BuyProduct(iap);
        }


        /// <summary>
        /// Builds the parameters for the native purchase screen from the first subscription in the
        /// config and serializes them through the controller.
        /// </summary>
        private void OnOpenPurchaseScreenButton()
        {
            var product = _easyStore.GetProductByStoreType(StoreProductType.Subscription).FirstOrDefault();
            if (product == null)
            {
                Debug.Log("no consumable product in config");
                return;
            }

            var purchaseScreenParams = new PurchaseScreenParameters();


            // Before products are loaded, or if the store returned no details for this id,
            // GetStoreProduct gives null. The config product is then wrapped in ProductMock so
            // ProductId and Price can still be read.
            var storeProduct = _easyStore.GetStoreProduct(product);
            if (storeProduct == null)
            {
                var mock = new ProductMock(product);
                storeProduct = mock;
            }

            purchaseScreenParams.productIds.Add(storeProduct.ProductId);
            purchaseScreenParams.AddParameter("logoImageRes", "icon_file_name_without_extension");

            purchaseScreenParams.AddParameter("titleText", "Title");
            purchaseScreenParams.AddParameter("titleTextColor", PurchaseScreenParameters.GetStringHexRGB(new Color32(0, 0, 0, 255)));

            purchaseScreenParams.AddButton(null, "#fd6550", "#cc45c6", "Try for Free");

            purchaseScreenParams.AddParameter("sellingPointsText", "Three lines\nProduct\nDescription");
            purchaseScreenParams.AddParameter("disclaimerTextRes", "week_3d_trial_details");
            purchaseScreenParams.AddParameter("disclaimerTextResPrice", storeProduct.Price);

            // Folds the ratio so it is always at least 1 in both orientations. For example,
            // 1920x1080 gives 1.78 and 1080x1920 gives 0.5625, which becomes 1.78; both are at or
            // above 1.4 and get no animation. 1024x768 gives 1.33, which counts as square and gets
            // Partial.
            var aspectRatio = (float) Screen.width/Screen.height;
            if (aspectRatio < 1)
            {
                aspectRatio = 1.0f/aspectRatio;
            }

            var isAspectSquare = aspectRatio < 1.4f;
            purchaseScreenParams.SetAnimationType(isAspectSquare ? PurchaseScreenParameters.AnimationType.Partial : PurchaseScreenParameters.AnimationType.None);


            purchaseScreenParams.productIds.Add(product.StoreId);
            _easyStore.OpenPurchaseScreen(purchaseScreenParams);
        }

        private void OnNonConsumButton()
        {
            var iap = _easyStore.GetProductByStoreType(StoreProductType.NonConsumable).FirstOrDefault();
            if (iap == null)
            {
                Debug.Log("no non-consumable product in config");
                return;
            }
            _easyStore.BuyProduct(iap);
        }

        private void OnSubscrButton()
        {
            var iap = _easyStore.GetProductByStoreType(StoreProductType.Subscription).FirstOrDefault();
            if (iap == null)
            {
                Debug.Log("no subscription product in config");
                return;
            }

            _easyStore.BuyProduct(iap);
        }

        /// <summary>
        /// With EasyStoreAndroid this only logs a message and raises no restore event.
        /// </summary>
        private void OnRestoreButton()
        {
            _easyStore.RestorePurchases();
        }

        /// <summary>
        /// A new builder drops the whole accumulated log text at once.
        /// </summary>
        private void OnClearButton()
        {
            _log = new StringBuilder();
            LogText.text = _log.ToString();
        }

        #endregion

    }
}
