/*
 * Fills a list of Picture records from the native plugin's picture enumeration. load clears the
 * list, points the static receiver at this instance and passes the plugin a static callback. Each
 * callback goes to that instance, which builds one Picture and appends it. The receiver is cleared
 * again once the plugin call returns.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// All pictures reported by the native plugin, loaded like the other lists.
/// </summary>
public class EBRIPictures
{
    public class Picture
    {
        public int collection_id;
        public int spicture_id;
        public int internal_id;
        public enPictureState pState;
        public enPictureType pType;
        public string icon;
        public string game;
        public bool isMystery;
        public bool isCompleted;
        public int dday;
        public string event_category;
        public static class Category1
        {
            public const int regular = 1;
        }
    }
    
    /// <summary>
    /// Holds only the results of the last load, since load clears it before enumerating.
    /// </summary>
    public List<Picture> pictures = new List<Picture>();
    
    /// <summary>
    /// Created once and held in a static field, so every load passes the plugin the same delegate
    /// instance.
    /// </summary>
    private static TALNOZOPlugin.DelegateEnumeratePictures s_enumeratePicturesDelegate = 
        new TALNOZOPlugin.DelegateEnumeratePictures(__DelegateEnumeratePictures);
    
    public void load()
    {
        pictures.Clear();
        __activeReceiver = this;
        TALNOZOPlugin.talnozoEnumeratePictures(s_enumeratePicturesDelegate);
        __activeReceiver = null;
    }
    
    /// <summary>
    /// Set only while the plugin call in load runs, so the static callback forwards to whichever
    /// instance is loading at that moment.
    /// </summary>
    static EBRIPictures __activeReceiver = null;
    
    /// <summary>
    /// isMystery and isCompleted arrive as ints where non-zero means true.
    /// </summary>
    [MonoPInvokeCallback(typeof(TALNOZOPlugin.DelegateEnumeratePictures))]
    private static void __DelegateEnumeratePictures(int collection_id, int spicture_id, int internal_id, int pState, int pType, 
                                                    string icon, string game, int isMystery, int isCompleted, int dday, string event_category)
    {
        __activeReceiver._DelegateEnumeratePictures(collection_id, spicture_id, internal_id, pState, pType, icon, game, isMystery == 0 ? false : true, isCompleted == 0 ? false : true, dday, event_category);
    }
    
    private void _DelegateEnumeratePictures(int collection_id, int spicture_id, int internal_id, int pState, int pType, 
                                            string icon, string game, bool isMystery, bool isCompleted, int dday, string event_category)
    {
        Picture pic = new Picture();
        pic.collection_id = collection_id;
        pic.spicture_id = spicture_id;
        pic.internal_id = internal_id;
        // State and type are cast without checks, so the native numbering must match these enums.
        pic.pState = (enPictureState)pState;
        pic.pType = (enPictureType)pType;
        pic.icon = icon;
        pic.game = game;
        pic.isMystery = isMystery;
        pic.isCompleted = isCompleted;
        pic.dday = dday;
        pic.event_category = event_category;
        // Records are appended in the order the plugin reports them, with no check for duplicates.
        pictures.Add(pic);
    }
}
