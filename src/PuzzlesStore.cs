/*
 * Connects the EasyStore controller to a SQLite purchase record and passes the store's callbacks
 * on as this class's own events. Awake must run before any other member is used, because it
 * creates both `_easyStore` and `_iaps`. When `BuyProduct` or `GetPrice` is given a product id the
 * config does not have, `GetProduct` registers it as a non-consumable. New purchases and restored
 * transactions both go through `AddPurchased`. It writes to `_iaps` and PlayerPrefs before
 * `PurchaseComplete` listeners are called.
 */
using System;
using System.Collections.Generic;
using CalroRex.EasyStore;
using CalroRex.EasyStore.EasyStoreMock;
using UnityEngine;

/// <summary>
/// The game's store: joins the EasyStore SDK (Google Play billing) to the purchases kept in SQLite.
/// Products the content names (pictures, collections) are added to the config when first asked for.
/// </summary>
public class PuzzlesStore : SingletonMonoBehaviour<PuzzlesStore>
{
    public const string MONTH_SUBSCRIPTION = "com.calrorex.puzzles.month";
    public const string YEAR_SUBSCRIPTION = "com.calrorex.puzzles.year";
    public const string REMOVE_ADS = "puzzle_remove_ads_1";

    public event Action ProductsLoaded;
    public event Action<ProductInfo> PurchaseBegan;
    public event IapCompletedEventHander PurchaseComplete;
    public event IapFailedEventHandler PurchaseFailed;

    private EasyStoreController _easyStore;
    private IPuzzlesIapsData _iaps;

    public bool IsAllProductsLoaded { get { return _easyStore.IsAllProductsLoaded; } }

    public bool IsInternetConnection
    {
        get { return Application.internetReachability != NetworkReachability.NotReachable; }
    }

    private void Awake()
    {
        DontDestroyOnLoad(gameObject);
        _iaps = new PuzzlesIapsSqlite(PuzzlesIapsSqlite.DB_NAME);

        var config = new StoreConfigData();
        config.Products.Add(NewProduct(MONTH_SUBSCRIPTION, StoreProductType.Subscription));
        config.Products.Add(NewProduct(YEAR_SUBSCRIPTION, StoreProductType.Subscription));
        config.Products.Add(NewProduct(REMOVE_ADS, StoreProductType.NonConsumable));

        _easyStore = new EasyStoreController(gameObject.AddComponent<EasyStoreAndroid>(), config);
        // The handlers are attached before `Init` at the end of Awake, so any callback that `Init`
        // triggers already finds its handler.
        _easyStore.PurchaseStarted += OnPurchaseStarted;
        _easyStore.PurchaseComplete += OnPurchaseComplete;
        _easyStore.PurchaseFailed += OnPurchaseFailed;
        _easyStore.TransactionsUpdated += OnTransactionsUpdated;
        _easyStore.LoadProductsResult += OnLoadProductsResult;
        _easyStore.Init(new EasyStoreInitParams());
    }

    public void LoadProducts()
    {
        _easyStore.LoadProducts();
    }

    public void BuyProduct(string productId)
    {
        if (string.IsNullOrEmpty(productId))
        {
            Debug.LogWarning("[Store] no product to buy");
            return;
        }
        // An unknown id is added as `NonConsumable`, so a subscription can only be bought
        // correctly through the two ids that Awake puts in the config.
        _easyStore.BuyProduct(GetProduct(productId));
    }

    public void BuyMonthSubscription()
    {
        BuyProduct(MONTH_SUBSCRIPTION);
    }

    public void BuyYearSubscription()
    {
        BuyProduct(YEAR_SUBSCRIPTION);
    }

    public bool IsIapPurchased(string productId)
    {
        return _iaps.IsPurchased(productId);
    }

    /// <summary>
    /// Unlocks without a purchase (a rewarded video): recorded, nothing else.
    /// </summary>
    public void SetIapPurchased(string productId)
    {
        if (string.IsNullOrEmpty(productId))
        {
            return;
        }
        _iaps.AddToPurchased(productId);
        // Writes the same PlayerPrefs flag that `AddPurchased` writes for non-subscriptions, but
        // keyed by the product id here rather than by `StoreId`.
        PlayerPrefs.SetInt(productId, 1);
    }

    /// <summary>
    /// The store's price text, or empty while it is not loaded; shouldDownload asks the store for
    /// a product not yet known.
    /// </summary>
    public string GetPrice(string productId, bool shouldDownload)
    {
        var product = _easyStore.GetIProductInfoById(productId);
        // Example: the first call for a new id "pic_12" with `shouldDownload` true registers it
        // and starts a load. If no store product comes back yet, the result is empty, and callers
        // can ask again after `ProductsLoaded`. Later calls find the product, so they start no
        // further load.
        if (product == null && shouldDownload && !string.IsNullOrEmpty(productId))
        {
            product = GetProduct(productId);
            _easyStore.LoadProducts();
        }
        var storeProduct = product == null ? null : _easyStore.GetStoreProduct(product);
        return storeProduct == null ? string.Empty : storeProduct.Price;
    }

    public IStoreProduct GetMonthSubscription()
    {
        return GetSubscription(MONTH_SUBSCRIPTION);
    }

    public IStoreProduct GetYearSubscription()
    {
        return GetSubscription(YEAR_SUBSCRIPTION);
    }

    public string FormatPriceMicros(IStoreProduct product, long priceMicros)
    {
        // `product` must not be null, since its `Locale` is read first.
        return _easyStore.FormatMicrosPrice(product.Locale, priceMicros);
    }

    private IStoreProduct GetSubscription(string productId)
    {
        var product = _easyStore.GetIProductInfoById(productId);
        // Falls back to a `ProductMock` built from the config entry when the store has no details,
        // so this never returns null.
        return _easyStore.GetStoreProduct(product) ?? new ProductMock(product);
    }

    private ProductInfo GetProduct(string productId)
    {
        var product = _easyStore.GetIProductInfoById(productId);
        if (product == null)
        {
            product = NewProduct(productId, StoreProductType.NonConsumable);
            _easyStore.AddProducts(new List<ProductInfo> { product });
        }
        return product;
    }

    private static ProductInfo NewProduct(string productId, StoreProductType type)
    {
        return new ProductInfo { ProductId = productId, StoreProductType = type };
    }

    /// <summary>
    /// Owned products are recorded before anyone hears of them, so IsIapPurchased already answers
    /// true; a subscription also marks the player as subscribed.
    /// </summary>
    private void AddPurchased(List<ProductInfo> iaps, bool isRestore)
    {
        // `isRestore` is true only when coming from `OnTransactionsUpdated` and false for a
        // purchase completed in this session.
        _iaps.AddToPurchased(iaps, isRestore);
        foreach (var iap in iaps)
        {
            if (iap.StoreProductType == StoreProductType.Subscription)
            {
                // This flag is only ever set to true here, never cleared.
                PuzzlesAbSubscriptionManager.IsSubsBought = true;
            }
            else
            {
                PlayerPrefs.SetInt(iap.StoreId, 1);
            }
        }
    }

    #region callbacks from EasyStore

    private void OnPurchaseStarted(ProductInfo product)
    {
        if (PurchaseBegan != null)
        {
            PurchaseBegan(product);
        }
    }

    private void OnPurchaseComplete(List<ProductInfo> iaps)
    {
        AddPurchased(iaps, false);
        if (PurchaseComplete != null)
        {
            PurchaseComplete(iaps);
        }
    }

    private void OnPurchaseFailed(EasyStoreErrorMessage errorMessage)
    {
        Debug.LogFormat("[Store] purchase failed: {0} {1}", errorMessage.errorCode, errorMessage.errorDescription);
        if (PurchaseFailed != null)
        {
            PurchaseFailed(errorMessage);
        }
    }

    private void OnTransactionsUpdated(List<ProductInfo> iaps)
    {
        AddPurchased(iaps, true);
    }

    private void OnLoadProductsResult(bool success, EasyStoreErrorMessage errorMessage)
    {
        // A failed load raises nothing, and its error message is dropped.
        if (success && ProductsLoaded != null)
        {
            ProductsLoaded();
        }
    }

    #endregion
}
