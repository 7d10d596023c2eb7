using System;

namespace CalroRex.EasyStore
{
    /// <summary>
    /// A product as the game knows it; StoreId is the id the store sells it under.
    /// </summary>
    [Serializable]
    public class ProductInfo
    {
        public string ProductId;
        public string GooglePlayProductID;
        public string ItunesProductID;
        public StoreProductType StoreProductType;
        public string GameProductType;
        public int ProductAmount;
        public string DefaultPrice;

        public string StoreId
        {
            get { return string.IsNullOrEmpty(GooglePlayProductID) ? ProductId : GooglePlayProductID; }
        }
    }
}
