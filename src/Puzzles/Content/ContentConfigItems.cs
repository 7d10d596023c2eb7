/*
 * Data structs for filter, daily notification and store category config entries, holding ids, icon
 * names, prices and event names as public fields.
 */
using System;

namespace Puzzles.Content
{
    /// <summary>
    /// Serializable lets Unity's serializer and JsonUtility fill these public fields by name.
    /// </summary>
    [Serializable]
    public struct ConfigFilterItem
    {
        public string ltype;
        public int picture_id;
        public string icon;
        public string game;
        public string inapp;
        public string price;
        public int ex;
        public string event_category;
    }

    public struct DailyNotficaitonConfigItem
    {
        public string icon;
        public int picture_id;
        public string event_category;
    }

    [Serializable]
    public struct StoreConfigCategory
    {
        public string icon;
        public string name;
        public int category_id;
        public string type;
        public string event_name;
    }
}
