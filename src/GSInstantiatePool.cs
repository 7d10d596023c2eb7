/*
 * Keeps two lists of pooled copies, those handed out and those waiting, and moves items between
 * them. instantiatePool takes the first waiting copy or instantiates the prefab, and unUseItem
 * takes back a copy this pool handed out. Each move calls the item's _setUsed, which notifies
 * handlers on the item's object.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Copies of one prefab, handed out and given back; a given-back copy waits inactive under the
/// pool for the next take.
/// </summary>
public class GSInstantiatePool : MonoBehaviour
{
    [SerializeField] private GameObject _prefab;

    private readonly List<GSInstantiatePoolItem> _unused = new List<GSInstantiatePoolItem>();
    private readonly List<GSInstantiatePoolItem> _used = new List<GSInstantiatePoolItem>();

    public GameObject instantiatePool()
    {
        // By default the copy is placed under the pool itself, at its local origin.
        return instantiatePool(transform, Vector3.zero);
    }

    public GameObject instantiatePool(Transform parent, Vector3 localPosition)
    {
        // Pruning destroyed copies first keeps a destroyed item from being handed out.
        updatePool();
        GSInstantiatePoolItem item;
        if (_unused.Count > 0)
        {
            item = _unused[0];
            _unused.RemoveAt(0);
        }
        else
        {
            GameObject gobj = Instantiate(_prefab);
            item = gobj.GetComponent<GSInstantiatePoolItem>();
            // A copy without the marker component gets one added, so every handed-out copy can be
            // given back.
            if (item == null) item = gobj.AddComponent<GSInstantiatePoolItem>();
        }
        _used.Add(item);
        // With worldPositionStays set to false, the copy keeps its local transform values under
        // the new parent.
        item.transform.SetParent(parent, false);
        item.transform.localPosition = localPosition;
        item.gameObject.SetActive(true);
        // The copy is activated before _setUsed, so handlers see an active object whose parentPool
        // is already set.
        item._setUsed(this);
        return item.gameObject;
    }

    public void unUseItem(GSInstantiatePoolItem item)
    {
        // Items this pool did not hand out, or items returned twice, are ignored.
        if (!_used.Remove(item)) return;
        _unused.Add(item);
        item._setUsed(null);
        item.gameObject.SetActive(false);
        item.transform.SetParent(transform, false);
    }

    /// <summary>
    /// Forgets copies that were destroyed with their parents.
    /// </summary>
    public void updatePool()
    {
        _used.RemoveAll(i => i == null);
        _unused.RemoveAll(i => i == null);
    }

    public void destroyUnused()
    {
        foreach (var item in _unused)
        {
            // The null check skips copies already destroyed elsewhere; handed-out copies are not
            // touched.
            if (item != null) Destroy(item.gameObject);
        }
        _unused.Clear();
    }
}
