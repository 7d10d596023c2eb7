/*
 * Loads in-progress saves from the native plugin and can attach picture records to them. load
 * enumerates all saves. loadLastSave passes true to the same plugin call and returns the first
 * item received, or null if none arrived. Both clear the list and route callbacks through a static
 * receiver that is set only during the call, so the list holds only the latest enumeration.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class TALNOZOInProgress
{
    public class Item
    {
        public string game;
        public string icon;
        public int save_id;
        public int picture_id;
        public float completed;
        public bool rotation;
        public GameUtils.GameSize size;
        public TALNOZOPlugin.PictureType picture_type;
        public bool isMystery;

        public EBRIPictures.Picture picture;
    }
    
    public List<Item> items = new List<Item>();
    
    private static TALNOZOPlugin.DelegateEnumerateSaves s_enumerateSavesDelegate = 
        new TALNOZOPlugin.DelegateEnumerateSaves(__DelegateEnumerateSaves);
    /// <summary>
    /// A second delegate over the same static callback, used only by loadLastSave.
    /// </summary>
    private static TALNOZOPlugin.DelegateEnumerateSaves s_enumerateLastSaveDelegate = 
        new TALNOZOPlugin.DelegateEnumerateSaves(__DelegateEnumerateSaves);
    
    public void load()
    {
        items.Clear();
        __activeReceiver = this;
        TALNOZOPlugin.talnozoEnumerateSaves(s_enumerateSavesDelegate, false);
        __activeReceiver = null;
    }
    
    public Item loadLastSave()
    {
        items.Clear();
        __activeReceiver = this;
        TALNOZOPlugin.talnozoEnumerateSaves(s_enumerateLastSaveDelegate, true);
        __activeReceiver = null;

        return items.Count > 0 ? items[0] : null;
    }
    
    static TALNOZOInProgress __activeReceiver = null;
    
    [MonoPInvokeCallback(typeof(TALNOZOPlugin.DelegateEnumerateSaves))]
    private static void __DelegateEnumerateSaves(
        string game,
        string icon,
        int save_id,
        int picture_id,
        float completed,
        int rotation,
        Int32 size,
        TALNOZOPlugin.PictureType picture_type,
        int isMystery)
    {
        // The native side passes flags as ints; any nonzero value, such as 2, becomes true.
        __activeReceiver._DelegateEnumerateSaves(game, icon, save_id, picture_id, completed, rotation, size, picture_type, isMystery == 0 ? false : true);
    }
    
    private void _DelegateEnumerateSaves(
        string game,
        string icon,
        int save_id,
        int picture_id,
        float completed,
        int rotation,
        Int32 size,
        TALNOZOPlugin.PictureType picture_type,
        bool isMystery)
    {
        Item it = new Item();
        it.game = game;
        it.icon = icon;
        it.save_id = save_id;
        it.picture_id = picture_id;
        it.completed = completed;
        it.rotation = rotation == 0 ? false : true;
        // The int is cast straight to GameUtils.GameSize, so the plugin's values must match that
        // enum's values.
        it.size = (GameUtils.GameSize)size;
        it.picture_type = picture_type;
        it.isMystery = isMystery;
        items.Add(it);
    }
    
    /// <summary>
    /// Each item takes the first picture whose internal_id equals its picture_id. Items with no
    /// match keep a null picture, because load creates them fresh. Call this after load or
    /// loadLastSave, since both replace the items.
    /// </summary>
    public void joinPictures(EBRIPictures pictures)
    {
        foreach (var item in items)
        {
            foreach (var picture in pictures.pictures)
            {
                if (item.picture_id==picture.internal_id)
                {
                    item.picture = picture;
                    break;
                }
            }
        }
    }
}
