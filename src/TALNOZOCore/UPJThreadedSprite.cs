/*
 * Lets many sprites share one `Address`. `Processor` attaches each sprite to it (`_attach` adds it
 * to the address's `sprites` list) and reports the outcome through `_loaded`, which applies the
 * texture and informs the handler. The renderer is enabled only while drawing is allowed and the
 * shared address holds a texture. `OnEnable`, `OnDisable`, `OnDestroy` and `clear` hand the
 * address back to `Processor` or request it again, following the object's life.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TALNOZOCore
{
    /// <summary>
    /// Shows on the GSSprite beside it the texture that Processor loads for its address; the
    /// sprite keeps its size and is drawn only once loaded.
    /// </summary>
    [RequireComponent(typeof(GSSprite))]
    public class UPJThreadedSprite : MonoBehaviour
    {
        public interface IHandler
        {
            void threadedSpriteLoaded(UPJThreadedSprite sprite, bool loaded);
        }

        /// <summary>
        /// What to load (file, URL, library photo or Facebook photo); one loaded texture per key,
        /// shared by the sprites that hold it.
        /// </summary>
        public class Address
        {
            public enum Kind { file, url, photo, fbphoto }

            public readonly Kind kind;
            public readonly string path;
            public readonly bool flag;
            public readonly string eventName;
            internal Texture2D texture;
            internal IntPtr nativeTexture;
            internal IntPtr request;
            internal int width;
            internal int height;
            internal int picture_id;
            internal readonly List<UPJThreadedSprite> sprites = new List<UPJThreadedSprite>();

            public Address(Kind kind, string path, bool flag, string eventName)
            {
                this.kind = kind;
                this.path = path;
                this.flag = flag;
                this.eventName = eventName;
            }

            public string key
            {
                // Example: kind url, flag false, path "a.png" gives "url:False:a.png". Addresses
                // equal in all three fields get the same key.
                get { return kind + ":" + flag + ":" + path; }
            }

            public string fbphoto
            {
                get { return kind == Kind.fbphoto ? path : null; }
            }
        }

        [NonSerialized] public IHandler handler;
        [NonSerialized] public float priority;
        [SerializeField] private bool _allowUnloadWhenInactive = true;
        private bool _allowDraw = true;
        private Address _address;
        private GSSprite _sprite;

        public GSSprite sprite
        {
            get { return _sprite != null ? _sprite : (_sprite = GetComponent<GSSprite>()); }
        }

        public Address address
        {
            get { return _address; }
        }

        public bool isLoaded
        {
            get { return _address != null && _address.texture != null; }
        }

        public bool isLoading
        {
            // Counts as loading while the native request handle is non-zero, independently of
            // whether a texture is already set.
            get { return _address != null && _address.request != IntPtr.Zero; }
        }

        public int textureWidth
        {
            // All three size/id getters give 0 until a texture is present.
            get { return isLoaded ? _address.width : 0; }
        }

        public int textureHeight
        {
            get { return isLoaded ? _address.height : 0; }
        }

        public int picture_id
        {
            get { return isLoaded ? _address.picture_id : 0; }
        }

        public bool allowDraw
        {
            set
            {
                _allowDraw = value;
                // Takes effect at once by re-evaluating the renderer.
                _show();
            }
        }

        /// <summary>
        /// When true, a loaded texture is given back to Processor while the object is inactive (it
        /// stays shown until clearPictures frees it) and taken again when the object is enabled.
        /// </summary>
        public bool allowUnloadWhenInactive
        {
            set { _allowUnloadWhenInactive = value; }
        }

        public void clear()
        {
            if (_address == null)
                return;
            // Released before `_address` is cleared, because `_release` needs the address.
            // `_setTexture(null)` then hides the renderer, since `isLoaded` is now false.
            Processor.shared._release(this, _address);
            _address = null;
            _setTexture(null);
        }

        internal void _attach(Address address)
        {
            _address = address;
            address.sprites.Add(this);
        }

        internal void _loaded(bool loaded)
        {
            // On failure the texture is left as it was, but the handler is still told, with false.
            if (loaded)
                _setTexture(_address.texture);
            if (handler != null)
                handler.threadedSpriteLoaded(this, loaded);
        }

        private void _setTexture(Texture2D texture)
        {
            // The size is read before the texture is assigned and written back after, so assigning
            // the texture cannot change the sprite's size.
            Vector2 size = sprite.size;
            sprite.texture = texture;
            sprite.size = size;
            _show();
        }

        private void _show()
        {
            GSUtils.renderer(this).enabled = _allowDraw && isLoaded;
        }

        void OnEnable()
        {
            // If this sprite is no longer in its address's list, it asks `Processor` to load it
            // again. Otherwise it only refreshes the renderer.
            if (_address != null && !_address.sprites.Contains(this))
                Processor.shared._loadSprite(this, _address);
            else
                _show();
        }

        void OnDisable()
        {
            // Only a loaded texture is released, so a sprite still waiting on its request keeps
            // it.
            if (_allowUnloadWhenInactive && isLoaded)
                Processor.shared._release(this, _address);
        }

        void OnDestroy()
        {
            // Released whatever `_allowUnloadWhenInactive` says, whenever an address is held.
            if (_address != null)
                Processor.shared._release(this, _address);
        }
    }
}
