/*
 * Contract for an in-app store and the data it exchanges. Init takes init params and config data,
 * and AddProducts takes ProductInfo entries. GetStoreProduct maps a ProductInfo to an
 * IStoreProduct that carries price text and a micros amount. Outcomes of loading, purchase,
 * restore and transaction updates come back through events. On success the handlers receive the
 * affected ProductInfo list, and on failure they receive an EasyStoreErrorMessage. The purchase
 * screen reports its steps as EasyUIEvent values.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CalroRex.EasyStore
{
    public enum StoreProductType
    {
        Consumable,
        NonConsumable,
        Subscription,
    }

    public enum EasyUIEvent
    {
        showBuyScreen,
        BuyScreenActionClose,
        BuyScreenActionBuy,
        BuyScreenActionRestore,
        BuyScreenActionEULA,
        BuyScreenActionPrivacy,
        showBuyScreenCancelled,
        closeBuyScreen
    }

    public interface IStoreProduct
    {
        string ProductId { get; }

        string Price { get; }

        string Title { get; }

        string Description { get; }

        string CurrencyCode { get; }

        /// <summary>
        /// A whole-number amount that FormatMicrosPrice can turn into text for a given localId,
        /// while Price is already text.
        /// </summary>
        long PriceAmountMicros { get; }

        string Locale { get; }
    }

    public interface ICalroRexStore
    {
        event IapCompletedEventHander TransactionsUpdated;

        event ProductsRequestEventHandler LoadProductsResult;

        event IapCompletedEventHander PurchaseComplete;

        event IapCompletedEventHander RestoreComplete;

        event IapCompletedEventHander PurchaseDeferred;

        event IapFailedEventHandler RestoreFailed;

        event IapFailedEventHandler PurchaseFailed;

        event EasyUIEventHandler PurchaseScreenUIEvent;

        bool IsInited { get; }

        void Init(EasyStoreInitParams initParams, StoreConfigData configData);

        void AddProducts(List<ProductInfo> products);

        IStoreProduct GetStoreProduct(ProductInfo product);

        string FormatFloatPrice(string localId, float price);

        string FormatMicrosPrice(string localId, long microsPrice);

        bool LoadProducts(EasyStoreProductsRequestData products);

        bool LoadProductsCancel();

        bool IsAllProductsLoaded();

        void RestorePurchases();

        void BuyProduct(ProductInfo product);

        void OpenPurchaseScreen(string json);

        void UpdateTransactions();

        DateTime GetServerTimestamp();
    }

    public delegate void IapCompletedEventHander(List<ProductInfo> iaps);

    /// <summary>
    /// The load result gets a success flag alongside the error message, unlike the failure-only
    /// handler below.
    /// </summary>
    public delegate void ProductsRequestEventHandler(bool success, EasyStoreErrorMessage errorMessage);

    public delegate void IapFailedEventHandler(EasyStoreErrorMessage errorMessage);

    public delegate void EasyUIEventHandler(EasyUIEvent uiEvent);
}
