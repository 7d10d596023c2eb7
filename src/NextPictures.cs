/*
 * Holds a list of picture entries plus link and source fields, and turns them into a JSON string
 * and back through EBRJson. Entries are added with addIPicture or addSpicture, can be reordered by
 * sort, and copy builds a separate list of new Icon objects. event_from is not part of the saved
 * string, and load leaves it unchanged. load replaces the list and the four link and source
 * fields.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class NextPictures
{
    public class Icon
    {
        public int    internal_id;
        public int    spicture_id;
        public string addr;
        public int    dday;
        public bool   isServer;

        public string type = string.Empty;

        /// <summary>
        /// Scratch position that only sort uses, so entries with equal isServer keep their original
        /// order.
        /// </summary>
        public int _tmpIndex;
    }

    public string link_name;
    public int    link_value;
    public string source_type;
    public string event_from;
    public int    source_id;

    public List<Icon> icons = new List<Icon>();

    public NextPictures(string link_name = null, int link_value = 0, string source_type = null, int source_id = 0, string event_from = null)
    {
        this.link_name = link_name;
        this.link_value = link_value;
        this.source_type = source_type;
        this.source_id = source_id;
        this.event_from = event_from;
    }

    /// <summary>
    /// Appends an entry keyed by internal_id; spicture_id stays 0 and isServer stays false.
    /// </summary>
    public Icon addIPicture(int internal_id, string addr, int dday = 0)
    {
        Icon ic = new Icon { internal_id = internal_id, addr = addr };
        icons.Add(ic);
        return ic;
    }

    public Icon addSpicture(int spicture_id, string addr, int dday, string type)
    {
        // A null type becomes an empty string, so save always writes a string for "t".
        Icon ic = new Icon { spicture_id = spicture_id, addr = addr, type = type ?? string.Empty };
        icons.Add(ic);
        return ic;
    }

    public string save()
    {
        EBRJson p = EBRJson.create();
        p["link_name"].asString = link_name;
        p["link_value"].asInt = link_value;
        p["source_type"].asString = source_type;
        p["source_id"].asInt = source_id;

        // Each icon becomes one object in the "items" array with short keys; isServer is stored as
        // 1 or 0.
        var items = p["items"];
        foreach (var i in icons)
        {
            var it = items.add();
            it["iid"].asInt = i.internal_id;
            it["sid"].asInt = i.spicture_id;
            it["a"].asString = i.addr;
            it["dday"].asInt = i.dday;
            it["s"].asInt = i.isServer ? 1 : 0;
            it["t"].asString = i.type;
        }

        return p.buildString();
    }

    public void load(string data)
    {
        // Existing icons are dropped before parsing, so load replaces the list rather than merging
        // into it.
        icons.Clear();

        EBRJson j = EBRJson.create(data);

        EBRJson items = j["items"];
        for (int i = 0; i < items.count; ++i)
        {
            EBRJson item = items[i];
            icons.Add(new Icon
            {
                internal_id = item["iid"].asInt,
                spicture_id = item["sid"].asInt,
                addr = item["a"].asString,
                dday = item["dday"].asInt,
                isServer = item["s"].asInt != 0,
                type = item["t"].asString
            });
        }

        link_name = j["link_name"].asString;
        link_value = j["link_value"].asInt;
        source_type = j["source_type"].asString;
        source_id = j["source_id"].asInt;
    }

    /// <summary>
    /// Server entries sort before the others, because true compares greater than false and b is
    /// compared to a. Within each group the lower _tmpIndex comes first. Example: [local#1,
    /// server#2, local#3] becomes [server#2, local#1, local#3].
    /// </summary>
    static Comparison<Icon> s_iconOrder = (Icon a, Icon b) =>
    {
        return a.isServer == b.isServer ? 
            a._tmpIndex.CompareTo(b._tmpIndex) :
            b.isServer.CompareTo(a.isServer);
    };

    /// <summary>
    /// List.Sort is not stable, so each icon is first numbered 1, 2, 3… in list order, and the
    /// comparison uses that number to break ties.
    /// </summary>
    public void sort()
    {
        int index = 0;
        foreach (var i in icons)
            i._tmpIndex = ++index;

        icons.Sort(s_iconOrder);
    }

    public NextPictures copy()
    {
        // New Icon objects are made, so changing the copy's entries leaves this list alone;
        // _tmpIndex is not carried over.
        var res = new NextPictures(link_name, link_value, source_type, source_id, event_from);
        foreach (var i in icons)
        {
            var ni = new NextPictures.Icon();
            ni.internal_id = i.internal_id; 
            ni.spicture_id = i.spicture_id; 
            ni.addr = i.addr; 
            ni.dday = i.dday;  
            ni.isServer = i.isServer; 
            ni.type = i.type; 
                
            res.icons.Add(ni);
        }

        return res;
    }
}
