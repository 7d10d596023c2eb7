using UnityEngine;

/// <summary>
/// Marks a pooled copy: parentPool is the pool that handed it out, null while it waits in the pool.
/// Every change is told to the IHandler components on the same object.
/// </summary>
public class GSInstantiatePoolItem : MonoBehaviour
{
    public interface IHandler
    {
        void instantiatePoolItemChangedUsed(GSInstantiatePoolItem item);
    }

    public GSInstantiatePool parentPool { get; private set; }

    internal void _setUsed(GSInstantiatePool pool)
    {
        parentPool = pool;
        foreach (var h in GetComponents<IHandler>())
        {
            h.instantiatePoolItemChangedUsed(this);
        }
    }
}
