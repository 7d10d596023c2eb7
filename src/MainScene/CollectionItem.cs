using UnityEngine;

namespace MainScene
{
    /// <summary>
    /// Collection tile: the icon, its text, and for a collection not owned a lock and a price.
    /// </summary>
    public class CollectionItem : MonoBehaviour, GSInstantiatePoolItem.IHandler
    {
        [SerializeField] public IconPicture iconPicture;
        [SerializeField] public GSUIText tText;
        [SerializeField] private GameObject _gobjLock;

        private bool _isLocked;

        public bool IsLocked
        {
            set
            {
                _isLocked = value;
                updateLabel();
            }
        }

        /// <summary>
        /// Shown on the icon's price label; the icon refreshes it when the store loads.
        /// </summary>
        public string price
        {
            set
            {
                iconPicture.tLabel.text = value;
                iconPicture.labelType = string.IsNullOrEmpty(value) ? IconPicture.enLabelType.none : IconPicture.enLabelType.price;
                iconPicture.updateLabel();
            }
        }

        private void Update()
        {
            updateLabel();
        }

        /// <summary>
        /// Like the icon's labels, the lock shows only once the picture has loaded.
        /// </summary>
        public void updateLabel()
        {
            if (_gobjLock != null)
            {
                bool show = _isLocked && iconPicture.thSprite.isLoaded;
                if (_gobjLock.activeSelf != show)
                {
                    _gobjLock.SetActive(show);
                }
            }
        }

        public void instantiatePoolItemChangedUsed(GSInstantiatePoolItem item)
        {
            // A reused tile starts unlocked and without a price; the icon is reset with it when it
            // sits on a child object (on the same object the pool tells it directly).
            if (item.parentPool != null)
            {
                _isLocked = false;
                if (iconPicture.gameObject != gameObject)
                {
                    iconPicture.instantiatePoolItemChangedUsed(item);
                }
                updateLabel();
            }
        }
    }
}
