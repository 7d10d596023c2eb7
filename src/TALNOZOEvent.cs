using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Analytics event: create(name).param(key, value).log(); log may be called again after a rename.
/// </summary>
public class TALNOZOEvent
{
    public string name;
    private readonly List<KeyValuePair<string, object>> _params = new List<KeyValuePair<string, object>>();

    private static string s_purchaseFrom;
    private static string s_purchaseCategory;
    private static readonly Dictionary<string, int> s_counterSession = new Dictionary<string, int>();

    public static TALNOZOEvent create(string name)
    {
        return new TALNOZOEvent { name = name };
    }

    public TALNOZOEvent param<T>(string name, T value)
    {
        _params.Add(new KeyValuePair<string, object>(name, value));
        return this;
    }

    /// <summary>
    /// Purchase events ("iap_*") carry the source recorded by the last talnozoEventSet_* call.
    /// </summary>
    public void log()
    {
        List<string> items = new List<string>();
        foreach (KeyValuePair<string, object> p in _params)
            items.Add(p.Key + "=" + Convert.ToString(p.Value, CultureInfo.InvariantCulture));
        if (name.StartsWith("iap_", StringComparison.Ordinal) && s_purchaseFrom != null)
        {
            items.Add("from=" + s_purchaseFrom);
            if (s_purchaseCategory != null)
                items.Add("category=" + s_purchaseCategory);
        }
        Debug.Log("event " + name + " {" + string.Join(", ", items) + "}");
    }

    /// <summary>
    /// How many times today this counter was asked for, this time included; kept in PlayerPrefs.
    /// </summary>
    public static int talnozoEventGet_counterDay(string name)
    {
        string today = DateTime.Now.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
        string key = "counterDay_" + name;
        int count = PlayerPrefs.GetString(key + "_day", "") == today ? PlayerPrefs.GetInt(key, 0) + 1 : 1;
        PlayerPrefs.SetString(key + "_day", today);
        PlayerPrefs.SetInt(key, count);
        return count;
    }

    /// <summary>
    /// How many times since the start of the app this counter was asked for, this time included.
    /// </summary>
    public static int talnozoEventGet_counterSession(string name)
    {
        int count;
        s_counterSession.TryGetValue(name, out count);
        s_counterSession[name] = ++count;
        return count;
    }

    public static void talnozoEventSet_store_puzzle_purchase_from(string from, string category)
    {
        s_purchaseFrom = from;
        s_purchaseCategory = category;
    }

    public static void talnozoEventSet_store_collection_purchase_from(string from, string category = null)
    {
        s_purchaseFrom = from;
        s_purchaseCategory = category;
    }
}
