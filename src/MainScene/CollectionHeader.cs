using UnityEngine;
using TALNOZOCore;

namespace MainScene
{
    /// <summary>
    /// Top of a collection screen: the featured picture, the title and the price button.
    /// </summary>
    public class CollectionHeader : MonoBehaviour
    {
        [SerializeField] public GSLayoutV2 layout;
        [SerializeField] public GSUIText tTitle;
        [SerializeField] public TextButton btnPrice;
        [SerializeField] public UPJThreadedSprite thSprite;

        [SerializeField] private GSLayoutV2 _layoutLeftSpace;
        [SerializeField] private GSLayoutV2 _layoutRightSpace;

        /// <summary>
        /// Empties the header while another collection loads, so nothing of the last one shows.
        /// </summary>
        public void reset()
        {
            tTitle.text = string.Empty;
            thSprite.clear();
            btnPrice.gameObject.SetActive(false);
        }

        /// <summary>
        /// Side margins; the caller lays the header out afterwards.
        /// </summary>
        public void setSpace(float space)
        {
            if (_layoutLeftSpace != null)
            {
                _layoutLeftSpace.dWidth.defaultValue = space;
            }
            if (_layoutRightSpace != null)
            {
                _layoutRightSpace.dWidth.defaultValue = space;
            }
        }
    }
}
