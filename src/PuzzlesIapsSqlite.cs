/*
 * Records completed in-app purchases in a SQLite database under the app's persistent data path. It
 * also keeps an in-memory list of product ids for ownership checks. The constructor opens or
 * creates the database and loads every stored id into that list. Both AddToPurchased overloads
 * skip ids already in the list, add new ones to it and insert rows for them. The batch overload
 * also switches off all ads when the remove-ads product appears, and passes each newly added
 * non-consumable id to TALNOZOPlugin.TalnozoIapSuccess.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SQLite4Unity3d;
using UnityEngine;

/// <summary>
/// One table row per recorded product: restored is 1 when the row came from a restore, and cdate is
/// the UTC time in round-trip "O" format.
/// </summary>
public class purchased
{
    [SQLite4Unity3d.PrimaryKey, AutoIncrement]
    public int id { get; set; }

    public string inapp { get; set; }

    public int restored { get; set; }

    public string cdate { get; set; }
}

public class PuzzlesIapsSqlite : IPuzzlesIapsData
{
    public const string DB_NAME = "db.sqlite";

    private string _dbPath;
    private SQLiteConnection _connection;

    private readonly List<string> _completedIaps;

    public PuzzlesIapsSqlite(string dbName)
    {
        _dbPath = Path.Combine(Application.persistentDataPath, dbName);
        Debug.Log(_dbPath);
        _connection =
            new SQLiteConnection(_dbPath, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create, storeDateTimeAsTicks:false);
        _connection.CreateTable<purchased>();
        // The table is read once here, so later lookups use only this list and do not see rows
        // written to the database by other means.
        _completedIaps = _connection.Table<purchased>().ToList().Select(x => x.inapp).ToList();
    }

    public bool IsPurchased(string productId)
    {
        return _completedIaps.Contains(productId);
    }

    public void AddToPurchased(List<CalroRex.EasyStore.ProductInfo> products, bool isRestore)
    {
        foreach (var p in products)
        {   
            Debug.Log(p.StoreId);
        }

        List<purchased> purchasedItems = new List<purchased>();

        var nonConsumableIds = new List<string>();

        bool noAdsFound = false;
        
        for (var i = 0; i < products.Count; i++)
        {
            var product = products[i];
            var id = product.StoreId;
            // This flag is set even when the id was recorded before, so ads are switched off again
            // on each batch that contains it, including restores.
            if (id == "puzzle_remove_ads_1")
            {
                noAdsFound = true;
            }
            if (_completedIaps.Contains(id))
            {
                continue;
            }

            var newpurchased = new purchased();
            newpurchased.inapp = id;
            newpurchased.restored = isRestore ? 1 : 0;
            newpurchased.cdate = System.DateTime.UtcNow.ToString("O");
            purchasedItems.Add(newpurchased);
            _completedIaps.Add(id);
            // The remove-ads id is never added to nonConsumableIds, whatever its product type.
            if (id == "puzzle_remove_ads_1")
            {
                noAdsFound = true;
            }
            else if (product.StoreProductType == CalroRex.EasyStore.StoreProductType.NonConsumable)
            {
                nonConsumableIds.Add(id);
            }
        }

        if (purchasedItems.Count > 0)
        {
            try
            {
                // All new rows are inserted in one call. If it throws, the exception goes to the
                // console while the ids stay in the memory list, so IsPurchased still returns true
                // for them during this session.
                _connection.InsertAll(purchasedItems);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }

        if (noAdsFound)
        {
            AdsManagerSingleton.adsManager.SetAllAdsEnable(false);
            AdsManagerOld.adsRemoved = true;
        }

        // Called even when the list is empty, in which case nothing is reported.
        LoadNonConsumableData(nonConsumableIds, isRestore);
    }

    /// <summary>
    /// Unlike the batch overload, this one neither changes ad settings nor reports to the plugin,
    /// and it adds the id to the list before attempting the insert.
    /// </summary>
    public void AddToPurchased(string iapId)
    {
        if (_completedIaps.Contains(iapId))
        {
            return;
        }

        _completedIaps.Add(iapId);
        var newpurchased = new purchased();
        newpurchased.inapp = iapId;
        newpurchased.restored = 0;
        newpurchased.cdate = System.DateTime.UtcNow.ToString("O");
        try
        {
            _connection.Insert(newpurchased);
        }
        catch (Exception e)
        {
            Console.WriteLine(e);
        }
    }

    private void LoadNonConsumableData(List<string> ids, bool isRestore)
    {
        foreach (var id in ids)
        {
            TALNOZOPlugin.TalnozoIapSuccess(id, isRestore);
        }
    }
}
