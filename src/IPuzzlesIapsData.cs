/*
 * Tracks purchased products by id, added either from a store product list or from a single id.
 */
using System.Collections.Generic;
using CalroRex.EasyStore;

public interface IPuzzlesIapsData
{
    bool IsPurchased(string productId);
    void AddToPurchased(List<ProductInfo> products, bool isRestore);
    void AddToPurchased(string iapId);
}
