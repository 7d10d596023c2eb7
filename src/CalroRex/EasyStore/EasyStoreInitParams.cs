/*
 * Settings sent to the native plugin as JSON at Init; the base class carries store ids by type,
 * which the controller refills from config.
 */
using System;
using System.Collections.Generic;


namespace CalroRex.EasyStore
{
    [Serializable]
    public class EasyStoreInitParams : EasyStoreProductsParams
    {
        public string appKey;
        /// <summary>
        /// Filled by EasyStoreAndroid.Init with its GameObject name.
        /// </summary>
        public string unityObject;
        public bool alerts;
        public bool logs;
        public bool sandbox;
    }

    public class EasyStoreProductsParams
    {
        public List<string> subs = new List<string>();
        public List<string> consumable = new List<string>();
        public List<string> nonconsumable = new List<string>();
    }
}
