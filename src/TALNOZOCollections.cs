/*
 * Loads the list of collections from the native plugin and looks them up by id. load clears the
 * list, points a static receiver at this instance and asks the plugin to enumerate. The plugin
 * calls a static callback once per collection, and that callback forwards to the receiver, which
 * appends a Collection. The receiver is cleared when the call returns, so only callbacks made
 * during that call reach an instance.
 */
using UnityEngine;
using System.Collections.Generic;

public class TALNOZOCollections
{
    public class Collection
    {
        public int    collection_id;
        public string icon;
        public string featured;
        public float  featured_anchor;
        public string name;
        public string message;
        public string event_category;

        public bool isDownloaded
        {
            get
            {
                // A collection counts as downloaded only when both the icon string and the
                // featured string are non-empty.
                return icon.Length>0 && featured.Length>0;
            }
        }
    }
    
    public List<Collection> collections = new List<Collection>();
    
    /// <summary>
    /// Kept in a static field so that the same delegate object is passed to the plugin on every
    /// load.
    /// </summary>
    private static TALNOZOPlugin.DelegateEnumerateCollections s_enumerateCollectionsDelegate = 
        new TALNOZOPlugin.DelegateEnumerateCollections(__DelegateEnumerateCollections);
    
    public void load()
    {
        collections.Clear();
        __activeReceiver = this;
        TALNOZOPlugin.talnozoEnumerateCollections(s_enumerateCollectionsDelegate);
        __activeReceiver = null;
    }
    
    static TALNOZOCollections __activeReceiver = null;
    
    [MonoPInvokeCallback(typeof(TALNOZOPlugin.DelegateEnumerateCollections))]
    private static void __DelegateEnumerateCollections(
        int collection_id,
        string icon,
        string featured,
        float featured_anchor,
        string name,
        string message,
        string event_category)
    {
        __activeReceiver._DelegateEnumerateCollections(
            collection_id,
            icon,
            featured,
            featured_anchor,
            name,
            message,
            event_category);
    }
    
    private void _DelegateEnumerateCollections(
        int collection_id,
        string icon,
        string featured,
        float featured_anchor,
        string name,
        string message,
        string event_category)
    {
        Collection coll = new Collection();
        coll.collection_id = collection_id;
        coll.icon = icon;
        coll.featured = featured;
        coll.featured_anchor = featured_anchor;
        coll.name =  name;
        coll.message = message;
        coll.event_category = event_category;
        
        collections.Add(coll);
    }
    
    public Collection byid(int collection_id)
    {
        // A linear scan that returns the first match; with ids 4 and 7 loaded, byid(9) returns
        // null.
        foreach (Collection coll in collections)
        {
            if (coll.collection_id == collection_id)
            {
                return coll;
            }
        }
        
        return null;
    }
}
