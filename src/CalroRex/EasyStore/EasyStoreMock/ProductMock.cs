namespace CalroRex.EasyStore.EasyStoreMock
{
    /// <summary>
    /// Stands for a product whose store details have not been loaded: the config's default price,
    /// no micros or currency.
    /// </summary>
    public class ProductMock : IStoreProduct
    {
        private readonly ProductInfo _product;

        public ProductMock(ProductInfo product)
        {
            _product = product;
        }

        public string ProductId { get { return _product.StoreId; } }
        public string Price { get { return _product.DefaultPrice; } }
        public string Title { get { return _product.ProductId; } }
        public string Description { get { return string.Empty; } }
        public string CurrencyCode { get { return string.Empty; } }
        public long PriceAmountMicros { get { return 0; } }
        public string Locale { get { return string.Empty; } }
    }
}
