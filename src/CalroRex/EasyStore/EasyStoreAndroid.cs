/*
 * Bridges ICalroRexStore to a Java billing class through static AndroidJavaClass calls that pass
 * JSON strings. Init must run first, because it creates _native, which every later call uses.
 * Replies come back as JSON strings to the private ES* methods, which parse them with JsonUtility,
 * update cached state and raise the interface events. Product details returned by the plugin pile
 * up in _storeData across loads. Purchases are mapped to the shared config list by StoreId, and
 * unknown ids are appended to that list.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace CalroRex.EasyStore
{
    /// <summary>
    /// Android interface to native plugin Easy Store
    /// </summary>
    public class EasyStoreAndroid : MonoBehaviour, ICalroRexStore
    {
        public event ProductsRequestEventHandler LoadProductsResult;
        public event IapCompletedEventHander PurchaseComplete;
        public event IapCompletedEventHander RestoreComplete;
        public event IapCompletedEventHander PurchaseDeferred;
        public event IapCompletedEventHander TransactionsUpdated;
        public event IapFailedEventHandler RestoreFailed;
        public event IapFailedEventHandler PurchaseFailed;

        public event EasyUIEventHandler PurchaseScreenUIEvent;

        AndroidJavaClass _native;

        public bool IsInited { get; private set; }

        private StoreConfigData _configData;
        private StoreDataAndroid _storeData;

        /// <summary>
        /// Validates arguments and keeps the config reference, which is the same list object the
        /// controller reads, so products added here are visible there.
        /// </summary>
        public void Init(EasyStoreInitParams initParams, StoreConfigData configData)
        {
            if (initParams == null)
            {
                throw new ArgumentNullException("initParams");
            }
            if (configData == null)
            {
                throw new ArgumentNullException("configData");
            }
            _configData = configData;

            // Tells the plugin which GameObject to send its callbacks to.
            initParams.unityObject = name;
            _native = new AndroidJavaClass("com.calrorex.billing.unity.BillingPlugin");

            var json = JsonUtility.ToJson(initParams);
            _native.CallStatic("EasyStoreInit", json);
            // Set right after the static call, without waiting for any native confirmation.
            IsInited = true;
        }

        bool _areProductsLoading;

        /// <summary>
        /// Sorts ids into subs, nonconsumable and consumable; any type other than Subscription or
        /// NonConsumable goes to consumable. The lists are then sent to the native side in one
        /// call.
        /// </summary>
        public void AddProducts(List<ProductInfo> products)
        {
            EasyStoreProductsParams productsParams = new EasyStoreProductsParams();

            for (int i = 0, n = products.Count; i < n; i++)
            {
                var product = products[i];
                switch (product.StoreProductType)
                {
                    case StoreProductType.Subscription:
                        productsParams.subs.Add(product.StoreId);
                        break;
                    case StoreProductType.NonConsumable:
                        productsParams.nonconsumable.Add(product.StoreId);
                        break;
                    default:
                        productsParams.consumable.Add(product.StoreId);
                        break;
                }
            }

            var json = JsonUtility.ToJson(productsParams);
            _native.CallStatic("EasyStoreAddProducts", json);
        }

        /// <summary>
        /// Removes ids already held in _storeData from the caller's request, so only missing
        /// products are asked for. For example, with 3 configured ids and 2 already loaded, one id
        /// is sent. It returns false without any native call or LoadProductsResult event when
        /// nothing is left. Note that it changes the passed requestData.
        /// </summary>
        public bool LoadProducts(EasyStoreProductsRequestData requestData)
        {
            if (_storeData != null)
            {
                for (int i = 0; i < _storeData.products.Count; i++)
                {
                    requestData.productIds.Remove(_storeData.products[i].ProductId);
                }
            }

            if (requestData.productIds.Count == 0)
            {
                return false;
            }

            var json = JsonUtility.ToJson(requestData);
            _native.CallStatic("EasyStoreLoad", json);
            return true;
        }

        public bool LoadProductsCancel()
        {
            return false;
        }

        /// <summary>
        /// True only when the number of cached store products equals the number of config products.
        /// Products dropped for having no price never enter the cache, so with 3 configured and one
        /// unpriced this stays false.
        /// </summary>
        public bool IsAllProductsLoaded()
        {
            if (_storeData == null)
            {
                return false;
            }
            return _storeData.products.Count == _configData.Products.Count;
        }

        /// <summary>
        /// Linear search of the cached store products by StoreId; null before any load or when the
        /// id was not returned.
        /// </summary>
        public IStoreProduct GetStoreProduct(ProductInfo product)
        {
            if (_storeData == null)
            {
                return null;
            }

            for (var i = 0; i < _storeData.products.Count; i++)
            {
                var storeProduct = _storeData.products[i];
                if (storeProduct.productId == product.StoreId)
                {
                    return storeProduct;
                }
            }
            return null;
        }



        public void RestorePurchases()
        {
            Debug.Log("Not supported (automatic) for android");
        }

        public void BuyProduct(ProductInfo product)
        {
            // Doubled braces are literal braces in string.Format, producing {"productId":
            // "<StoreId>"}.
            var json = string.Format("{{\"productId\": \"{0}\"}}", product.StoreId);
            _native.CallStatic("EasyStoreBuy", json);
        }

        public void OpenPurchaseScreen(string json)
        {
            _native.CallStatic("EasyStorePurchaseScreen", json);
        }

        #region native callbacks

        /// <summary>
        /// Native callbacks: they have no callers in C#, and each receives one JSON string from the
        /// plugin.
        /// </summary>
        private void ESProductsRequestFinished(string message)
        {
            var newStoreData = JsonUtility.FromJson<StoreDataAndroid>(message);
            // Iterates backwards so RemoveAt does not shift unvisited entries; products with a
            // null or empty price are dropped.
            for (int i = newStoreData.products.Count - 1; i >= 0; i--)
            {
                var product = newStoreData.products[i];
                if (string.IsNullOrEmpty(product.price))
                {
                    newStoreData.products.RemoveAt(i);
                }
            }
            // The first result becomes the cache; later results are appended to it, so repeated
            // loads extend the list.
            if (_storeData == null)
            {
                _storeData = newStoreData;
            }
            else
            {
                _storeData.products.AddRange(newStoreData.products);
            }

            if (LoadProductsResult != null)
            {
                // Always reports success with a null error, even when every product was dropped
                // for lacking a price.
                LoadProductsResult(true, null);
            }
        }

        private void ESProductsRequestFailed(string message)
        {
            var errorMessage = JsonUtility.FromJson<EasyStoreErrorMessage>(message);

            if (LoadProductsResult != null)
            {
                LoadProductsResult(false, errorMessage);
            }
        }

        /// <summary>
        /// Maps the reported purchases to config products and forwards them unchanged; nothing is
        /// consumed here.
        /// </summary>
        private void ESUpdateTransactionsFinished(string message)
        {
            var transactionResult = JsonUtility.FromJson<TransactionResultAndroid>(message);
            List<ProductInfo> result = GetProducts(transactionResult);

            if (TransactionsUpdated != null)
            {
                TransactionsUpdated(result);
            }
        }

        private void ESPaymentTransactionFinished(string message)
        {
            //consume consumable products automatically
            var productsResult = JsonUtility.FromJson<TransactionResultAndroid>(message);

            List<ProductInfo> result = GetProducts(productsResult);
            // Consume requests are sent before PurchaseComplete is raised, and each consumable in
            // the batch gets its own native call.
            for (int i = 0; i < result.Count; i++)
            {
                var product = result[i];
                if (product.StoreProductType == StoreProductType.Consumable)
                {
                    ComsumeProduct(product.StoreId);
                }
            }

            if (PurchaseComplete != null)
            {
                PurchaseComplete(result);
            }
        }

        private void ComsumeProduct(string productId)
        {
            string json = string.Format("{{\"productId\": \"{0}\"}}", productId);
            _native.CallStatic("EasyStoreConsume", json);
        }

        private void ESConsumeTransactionFailed(string message)
        {
            var consumeFail = JsonUtility.FromJson<ConsumeFailedMessage>(message);
        }

        /// <summary>
        /// Parses the native error JSON and passes it to PurchaseFailed listeners.
        /// </summary>
        private void ESPaymentTransactionFailed(string message)
        {
            var errorMessage = JsonUtility.FromJson<EasyStoreErrorMessage>(message);

            if (PurchaseFailed != null)
            {
                PurchaseFailed(errorMessage);
            }
        }

        #endregion

        #region IEasyStore code


        /// <summary>
        /// Micros are millionths of the currency unit, so 1990000 gives 1.99. The text uses
        /// float.ToString with the current culture.
        /// </summary>
        public string FormatMicrosPrice(string localId, long microsPrice)
        {
            float price = ((float)microsPrice) / 1000000;
            var strPrice = price.ToString();
            return strPrice;
        }

        public string FormatFloatPrice(string localId, float price)
        {
            var strPrice = price.ToString();
            return strPrice;
        }

        public void UpdateTransactions()
        {
        }

        /// <summary>
        /// Builds one ProductInfo per purchase. An id found in the config by StoreId returns that
        /// entry. An unknown id gets a new NonConsumable entry that uses the purchase id as its
        /// product and store ids; it is registered with the native plugin and appended to the
        /// shared config, which also raises the product count that IsAllProductsLoaded compares
        /// against.
        /// </summary>
        private List<ProductInfo> GetProducts(TransactionResultAndroid transactionResult)
        {
            List<ProductInfo> result = new List<ProductInfo>();
            for (int i = 0; i < transactionResult.purchases.Length; i++)
            {
                IapResultAndroid productResult = transactionResult.purchases[i];
                var iap = _configData.Products.FirstOrDefault(x => x.StoreId == productResult.productId);
                if (iap == null)
                {
                    iap = new ProductInfo();
                    iap.ProductId = productResult.productId;
                    iap.GooglePlayProductID = iap.ProductId;
                    iap.ItunesProductID = iap.ProductId;
                    iap.StoreProductType = StoreProductType.NonConsumable;

                    AddProducts(new List<ProductInfo> {iap});
                    _configData.Products.Add(iap);

                }
                result.Add(iap);
            }
            return result;
        }

        /// <summary>
        /// Returns the device's UTC clock; no server is contacted.
        /// </summary>
        public DateTime GetServerTimestamp()
        {
            return DateTime.UtcNow;
        }

        /// <summary>
        /// A negative delay waits one frame; otherwise it waits real seconds, unaffected by
        /// Time.timeScale. A null target is skipped.
        /// </summary>
        static IEnumerator InvokeDelayed<T>(Action<T> target, float delay, T arg)
        {
            if (delay < 0f)
            {
                yield return null;
            }
            else
            {
                yield return new WaitForSecondsRealtime(delay);
            }

            if (target != null)
            {
                target(arg);
            }
        }

        [Serializable]
        public class StoreDataAndroid
        {
            public List<ProductAndroid> products = new List<ProductAndroid>();
        }

        [Serializable]
        public class ConsumeFailedMessage : EasyStoreErrorMessage
        {
            public string productId;
        }

        /// <summary>
        /// Field names match the JSON keys the plugin sends, because JsonUtility maps by field
        /// name; the properties expose them through IStoreProduct.
        /// </summary>
        [Serializable]
        public class ProductAndroid : IStoreProduct
        {
            public string productId;
            public string type;
            public string price;
            public long price_amount_micros;
            public string price_currency_code;

            public string subscriptionPeriod;
            public string freeTrialPeriod;
            public string title;
            public string description;

            public string ProductId => productId;
            public string Price => price;
            public string Title => title;
            public string Description => description;
            public string CurrencyCode => price_currency_code;
            public long PriceAmountMicros => price_amount_micros;
            public string Locale => price_currency_code;
            public string Local => price_currency_code;
        }

        [Serializable]
        public class TransactionResultAndroid
        {
            /// <summary>
            /// Each entry is one purchase; only productId is read in this file.
            /// </summary>
            public IapResultAndroid[] purchases;
        }

        [Serializable]
        public class IapResultAndroid
        {
            public string packageName;
            public string productId;
            public long purchaseTime;
            public string developerPayload;
            public string orderId;
            public int purchaseState;
            public string purchaseToken;
        }
        #endregion
    }
}
