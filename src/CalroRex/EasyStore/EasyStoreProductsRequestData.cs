/*
 * A serializable holder for the product ids asked of the store; it starts empty.
 */
using System;
using System.Collections.Generic;

namespace CalroRex.EasyStore
{
    [Serializable]
    public class EasyStoreProductsRequestData
    {
        public List<string> productIds = new List<string>();
    }
}
