/*
 * Loads completed items from the native plugin; each item is an internal id paired with an
 * spicture_id. load clears the list and sets a static receiver for the length of the enumerate
 * call. Each plugin callback goes through the static method to append one Item, and callbacks that
 * arrive after load returns find no receiver.
 */
using UnityEngine;
using System.Collections.Generic;

public class TALNOZOCompleted
{
    public class Item
    {
        public int internal_id;
        public int spicture_id;
    }
    
    public List<Item> items = new List<Item>();
    
    private static TALNOZOPlugin.DelegateEnumerateCompleted s_enumerateCompletedDelegate = 
        new TALNOZOPlugin.DelegateEnumerateCompleted(__DelegateEnumerateCompleted);
    
    public void load()
    {
        items.Clear();
        __activeReceiver = this;
        TALNOZOPlugin.talnozoEnumerateCompleted(s_enumerateCompletedDelegate);
        __activeReceiver = null;
    }
    
    static TALNOZOCompleted __activeReceiver = null;
    
    [MonoPInvokeCallback(typeof(TALNOZOPlugin.DelegateEnumerateCompleted))]
    private static void __DelegateEnumerateCompleted(int internal_id, int spicture_id)
    {
        __activeReceiver._DelegateEnumerateCompleted(internal_id, spicture_id);
    }
    
    private void _DelegateEnumerateCompleted(int internal_id, int spicture_id)
    {
        Item it = new Item();
        it.internal_id = internal_id;
        it.spicture_id = spicture_id;
        items.Add(it);
    }
}
