/*
 * A list of JSON-backed items, each one or two units in size. The list can be reordered in place
 * so that items of size 1 sit in adjacent pairs.
 */
using System.Collections.Generic;
using UnityEngine;

class MixedItems {
    public List<Item> items = new List<Item>();

    public MixedItems() {
    }

    /// <summary>
    /// Walks the list once. Size-2 items stay put, and each size-1 item pulls the next size-1 item
    /// to sit right after it. For sizes [1,2,1,2], index 2 moves to index 1, giving [1,1,2,2].
    /// </summary>
    public void sort_2() {
        for (int i=0; i<items.Count; i++) {
            if (items[i].size == 2) {
                continue;
            }
            if (items[i].size == 1) {
                bool found = false;
                for (int j=i+1; j<items.Count; j++) {
                    if (items[j].size == 1) {
                        if (j > i+1) {
                            Item source = items[j];
                            items.RemoveAt(j);
                            items.Insert(i+1, source);
                        }
                        found = true;
                        break;
                    }
                }
                // Jump past the pair's partner so it is not paired again.
                if (found) {
                    i++;
                }else {
                    // A size-1 item with no partner is moved to the end of the list.
                    Item source = items[i];
                    items.RemoveAt(i);
                    items.Add(source);
                }
            }else {
                // Only sizes 1 and 2 are expected here.
                Debug.LogError("CODE ERROR");
            }
        }
    }

    public class Item {
        public EBRJson jItem;
        public int size;
    }
}
