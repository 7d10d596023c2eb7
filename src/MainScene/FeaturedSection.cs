/*
 * Holds a featured row's scroll and layout; when a pooled item reports no parent pool, it clears
 * the scroll of that item's FeaturedSection.
 */
using UnityEngine;

namespace MainScene
{
    public class FeaturedSection : MonoBehaviour
        , GSInstantiatePoolItem.IHandler
    {
        [SerializeField]
        public GSScrollCtrl     scroll;

        [SerializeField]
        public GSLayoutV2       layout;

        public void instantiatePoolItemChangedUsed(GSInstantiatePoolItem item)
        {
            if(item.parentPool==null)
            {
                item.GetComponent<FeaturedSection>().scroll.clear();
            }
        }
    }
}
