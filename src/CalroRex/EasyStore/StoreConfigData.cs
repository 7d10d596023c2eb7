/*
 * A serializable list of the products the store is configured with; it starts empty.
 */
using System;
using System.Collections.Generic;

namespace CalroRex.EasyStore
{
    [Serializable]
    public class StoreConfigData
    {
        public List<ProductInfo> Products = new List<ProductInfo>();
    }
}
