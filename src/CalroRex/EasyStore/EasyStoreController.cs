/*
 * Platform-neutral front end over an ICalroRexStore: it owns the config product list and forwards
 * calls and events between game code and the store. Init runs once. It subscribes to every store
 * event, fills the init parameters with config store ids by type, and then initializes the store.
 * Purchase, restore, load and product-detail calls do nothing, or return false or null, before
 * Init. Lookup methods filter the config list with LINQ, so they also see products the store
 * appends to it.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Linq;
using UnityEngine;

namespace CalroRex.EasyStore
{
    public class EasyStoreController
    {
        public event ProductsRequestEventHandler LoadProductsResult;
        public event Action<ProductInfo> PurchaseStarted;
        public event IapCompletedEventHander PurchaseComplete;
        public event IapCompletedEventHander PurchaseDeferred;
        public event IapCompletedEventHander RestoreComplete;
        public event IapCompletedEventHander TransactionsUpdated;
        public event IapFailedEventHandler RestoreFailed;
        public event IapFailedEventHandler PurchaseFailed;
        public event EasyUIEventHandler PurchaseScreenUIEvent;

        public bool IsInited { get; private set; }
        public bool IsAllProductsLoaded { get { return _store.IsAllProductsLoaded(); } }

        /// <summary>
        /// list of all defined products
        /// </summary>
        private readonly StoreConfigData _configData;

        private readonly ICalroRexStore _store;

        /// <summary>
        /// Both arguments are required; the config object is shared with the store after Init, not
        /// copied.
        /// </summary>
        public EasyStoreController(ICalroRexStore store, StoreConfigData configData)
        {
            if (store == null)
            {
                throw new ArgumentNullException("store");
            }
            if (configData == null)
            {
                throw new ArgumentNullException("configData");
            }
            _store = store;
            _configData = configData;
        }

        public void Init(EasyStoreInitParams initParams)
        {
            // A second call returns early, so store events are never subscribed twice.
            if (IsInited)
            {
                return;
            }
            _store.LoadProductsResult += OnLoadProductsResult;
            _store.PurchaseComplete += OnPurchaseComplete;
            _store.PurchaseFailed += OnPurchaseFailed;
            _store.RestoreComplete += OnRestoreComplete;
            _store.RestoreFailed += OnRestoreFailed;
            _store.PurchaseDeferred += OnPurchaseDeferred;
            _store.TransactionsUpdated += OnTransationsUpdated;

            _store.PurchaseScreenUIEvent += OnPurchaseScreenUiEvent;

            // Clears the caller's lists first so only ids from the current config are sent; any
            // type other than Subscription or NonConsumable counts as consumable.
            initParams.consumable.Clear();
            initParams.nonconsumable.Clear();
            initParams.subs.Clear();

            for (int i = 0, n = _configData.Products.Count; i < n; i++)
            {
                var product = _configData.Products[i];
                switch (product.StoreProductType)
                {
                    case StoreProductType.Subscription:
                        initParams.subs.Add(product.StoreId);
                        break;
                    case StoreProductType.NonConsumable:
                        initParams.nonconsumable.Add(product.StoreId);
                        break;
                    default:
                        initParams.consumable.Add(product.StoreId);
                        break;
                }
            }

            _store.Init(initParams, _configData);
            IsInited = true;
        }

        /// <summary>
        /// Appends to the config first and then registers with the store. With EasyStoreAndroid
        /// this needs Init to have run, since the native class is created there.
        /// </summary>
        public void AddProducts(List<ProductInfo> products)
        {
            _configData.Products.AddRange(products);
            _store.AddProducts(products);
        }

        /// <summary>
        /// Requests details for every configured StoreId. It returns false before Init, or when the
        /// store decides nothing needs loading; results arrive later through LoadProductsResult.
        /// </summary>
        public bool LoadProducts()
        {
            if (!IsInited)
            {
                return false;
            }

            var requestData = new EasyStoreProductsRequestData();
            requestData.productIds = new List<string>(_configData.Products.Count);

            for (var i = 0; i < _configData.Products.Count; i++)
            {
                requestData.productIds.Add(_configData.Products[i].StoreId);
            }

            return _store.LoadProducts(requestData);
        }

        public bool LoadProductsCancel()
        {
            return _store.LoadProductsCancel();
        }

        /// <summary>
        /// Deferred LINQ queries: the filter runs when enumerated, so products added to the list
        /// before then are included.
        /// </summary>
        public IEnumerable<ProductInfo> GetProductInfoByType(string gameProductType)
        {
            return _configData.Products.Where(x => x.GameProductType == gameProductType);
        }

        public IEnumerable<ProductInfo> GetProductByStoreType(StoreProductType productType)
        {
            return _configData.Products.Where(x => x.StoreProductType == productType);
        }

        /// <summary>
        /// Matches on ProductId, not StoreId, and returns null when no product matches.
        /// </summary>
        public ProductInfo GetIProductInfoById(string productId)
        {
            return _configData.Products.FirstOrDefault(x => x.ProductId == productId);
        }

        public IStoreProduct GetStoreProduct(ProductInfo product)
        {
            if (!IsInited)
                return null;
            return _store.GetStoreProduct(product);
        }

        public string FormatFloatPrice(string localId, float price)
        {
            return _store.FormatFloatPrice(localId, price);
        }

        public string FormatMicrosPrice(string localId, long microsPrice)
        {
            return _store.FormatMicrosPrice(localId, microsPrice);
        }

        public DateTime GetServerTimestamp()
        {
            return _store.GetServerTimestamp();
        }

        public void RestorePurchases()
        {
            if (!IsInited)
                return;
            _store.RestorePurchases();
        }

        /// <summary>
        /// PurchaseStarted fires before the store call and is skipped entirely before Init.
        /// </summary>
        public void BuyProduct(ProductInfo product)
        {
            if (!IsInited)
                return;

            if (PurchaseStarted != null)
            {
                PurchaseStarted(product);
            }

            _store.BuyProduct(product);
        }

        public void OpenPurchaseScreen(PurchaseScreenParameters parameters)
        {
            // Serialized with Json.NET into compact JSON, then passed on as a string.
            string json = JsonConvert.SerializeObject(parameters, Newtonsoft.Json.Formatting.None);
            _store.OpenPurchaseScreen(json);
        }

        public void OpenPurchaseScreen(string json)
        {
            _store.OpenPurchaseScreen(json);
        }

        public void UpdateTransactions()
        {
            _store.UpdateTransactions();
        }

        #region callbacks from store

        /// <summary>
        /// Each handler re-raises the store event to this controller's subscribers; the null check
        /// avoids invoking an event with no listeners.
        /// </summary>
        void OnLoadProductsResult(bool success, EasyStoreErrorMessage errormessage)
        {
            if (LoadProductsResult != null)
            {
                LoadProductsResult(success, errormessage);
            }
        }


        void OnRestoreFailed(EasyStoreErrorMessage errormessage)
        {
            if (RestoreFailed != null)
            {
                RestoreFailed(errormessage);
            }
        }

        void OnRestoreComplete(List<ProductInfo> iaps)
        {
            if (RestoreComplete != null)
            {
                RestoreComplete(iaps);
            }
        }


        void OnPurchaseFailed(EasyStoreErrorMessage errormessage)
        {
            if (PurchaseFailed != null)
            {
                PurchaseFailed(errormessage);
            }
        }

        void OnPurchaseComplete(List<ProductInfo> iaps)
        {
            if (PurchaseComplete != null)
            {
                PurchaseComplete(iaps);
            }
        }

        void OnPurchaseDeferred(List<ProductInfo> iaps)
        {
            if (PurchaseDeferred != null)
            {
                PurchaseDeferred(iaps);
            }
        }

        private void OnTransationsUpdated(List<ProductInfo> iaps)
        {
            if (TransactionsUpdated != null)
            {
                TransactionsUpdated(iaps);
            }
        }

        private void OnPurchaseScreenUiEvent(EasyUIEvent uievent)
        {
            if (PurchaseScreenUIEvent != null)
            {
                PurchaseScreenUIEvent(uievent);
            }
        }

        #endregion

    }
}
