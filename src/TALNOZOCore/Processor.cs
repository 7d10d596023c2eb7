/*
 * Keeps one shared cache of texture addresses keyed by address.key, so sprites asking for the same
 * address share a single native load. Each load goes to the native plugin under a small integer
 * request handle, which is recorded in _requests until the plugin reports back through
 * __DelegateLoadedTexture. That callback either wraps the native handle in an external Texture2D
 * or drops the entry on failure, then notifies every sprite listed on the address. _release
 * cancels a pending load once its last sprite leaves, and clearPictures later destroys loaded
 * textures that no sprite lists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TALNOZOCore
{
    /// <summary>
    /// Texture loader: asks the native library for a texture per address and hands it, through
    /// the registered loaded-texture callback, to every UPJThreadedSprite holding that address.
    /// Textures nobody holds stay cached until clearPictures.
    /// </summary>
    public class Processor
    {
        private static readonly Processor s_shared = new Processor();
        /// <summary>
        /// One Address per key; sprites loading an equal key reuse this entry and its texture or
        /// pending request.
        /// </summary>
        private readonly Dictionary<string, UPJThreadedSprite.Address> _cache = new Dictionary<string, UPJThreadedSprite.Address>();
        /// <summary>
        /// Pending loads by request handle; an entry lives from _request until the callback or a
        /// cancel in _release removes it.
        /// </summary>
        private readonly Dictionary<IntPtr, UPJThreadedSprite.Address> _requests = new Dictionary<IntPtr, UPJThreadedSprite.Address>();
        /// <summary>
        /// Last handle issued; it starts from zero, so the first request gets handle 1 and
        /// IntPtr.Zero stays free to mean no pending load.
        /// </summary>
        private int _lastRequest = 0;

        public static Processor shared
        {
            get { return s_shared; }
        }

        public void loadSpriteFile(UPJThreadedSprite sprite, string file)
        {
            _loadSprite(sprite, new UPJThreadedSprite.Address(UPJThreadedSprite.Address.Kind.file, file, false, null));
        }

        public void loadSpriteUrl(UPJThreadedSprite sprite, string url, string eventName = null)
        {
            _loadSprite(sprite, new UPJThreadedSprite.Address(UPJThreadedSprite.Address.Kind.url, url, false, eventName));
        }

        public void loadPhoto(UPJThreadedSprite sprite, string photoId, bool isGame)
        {
            _loadSprite(sprite, new UPJThreadedSprite.Address(UPJThreadedSprite.Address.Kind.photo, photoId, isGame, null));
        }

        public void loadSpriteFbPhoto(UPJThreadedSprite sprite, string url, bool isUrl)
        {
            _loadSprite(sprite, new UPJThreadedSprite.Address(UPJThreadedSprite.Address.Kind.fbphoto, url, isUrl, null));
        }

        /// <summary>
        /// An address already loaded is shown at once (the callback runs inside this call).
        /// </summary>
        public void _loadSprite(UPJThreadedSprite sprite, UPJThreadedSprite.Address address)
        {
            sprite.clear();
            // A null address or an empty path leaves the sprite cleared, with no load started.
            if (address == null || string.IsNullOrEmpty(address.path))
                return;
            UPJThreadedSprite.Address cached;
            if (!_cache.TryGetValue(address.key, out cached))
                _cache[address.key] = cached = address;
            sprite._attach(cached);
            // A texture already loaded is reported at once; a pending request is joined rather
            // than issued twice.
            if (cached.texture != null)
                sprite._loaded(true);
            else if (cached.request == IntPtr.Zero)
                _request(cached, sprite.priority);
        }

        /// <summary>
        /// Frees the cached textures that no sprite holds.
        /// </summary>
        public void clearPictures()
        {
            // Iterates over a copy because removing from _cache while enumerating its Values would
            // throw.
            foreach (UPJThreadedSprite.Address a in new List<UPJThreadedSprite.Address>(_cache.Values))
            {
                if (a.sprites.Count == 0 && a.texture != null)
                {
                    _cache.Remove(a.key);
                    UnityEngine.Object.Destroy(a.texture);
                    a.texture = null;
                    // The GPU-side release goes through the plugin render event, using the native
                    // handle kept from the callback.
                    GL.IssuePluginEvent(TALNOZOPlugin.ptr_talnozoUnloadTexture(), a.nativeTexture.ToInt32());
                }
            }
        }

        /// <summary>
        /// The sprite no longer holds the address; a load nobody waits for is cancelled.
        /// </summary>
        internal void _release(UPJThreadedSprite sprite, UPJThreadedSprite.Address address)
        {
            // Cancels only when this sprite was listed, it was the last one, and a load is still
            // pending; a loaded texture stays cached for clearPictures.
            if (!address.sprites.Remove(sprite) || address.sprites.Count > 0 || address.request == IntPtr.Zero)
                return;
            TALNOZOPlugin.talnozoCancelTexture(address.request);
            // Dropping the handle makes a late callback for it find nothing and return.
            _requests.Remove(address.request);
            address.request = IntPtr.Zero;
            _cache.Remove(address.key);
        }

        private void _request(UPJThreadedSprite.Address a, float priority)
        {
            IntPtr request = new IntPtr(++_lastRequest);
            a.request = request;
            _requests[request] = a;
            switch (a.kind)
            {
                case UPJThreadedSprite.Address.Kind.file: TALNOZOPlugin.talnozoFileTexture(request, a.path, priority); break;
                case UPJThreadedSprite.Address.Kind.url: TALNOZOPlugin.talnozoUrlTexture(request, a.path, priority, a.eventName); break;
                case UPJThreadedSprite.Address.Kind.photo: TALNOZOPlugin.talnozoPhotoTexture(request, a.path, a.flag, priority); break;
                case UPJThreadedSprite.Address.Kind.fbphoto: TALNOZOPlugin.talnozoFacebookPhotoTexture(request, a.path, a.flag, priority); break;
            }
        }

        /// <summary>
        /// Registered by TALNOZOPlugin.talnozoInitializeApplication; a zero texture means the load failed.
        /// </summary>
        [MonoPInvokeCallback(typeof(TALNOZOPlugin.DelegateLoadedTexture))]
        public static void __DelegateLoadedTexture(IntPtr request, IntPtr texture, int width, int height, int picture_id)
        {
            // Native code calls this static entry, which forwards to the shared instance.
            s_shared._DelegateLoadedTexture(request, texture, width, height, picture_id);
        }

        private void _DelegateLoadedTexture(IntPtr request, IntPtr texture, int width, int height, int picture_id)
        {
            UPJThreadedSprite.Address a;
            // Unknown handles, such as cancelled ones, are ignored.
            if (!_requests.TryGetValue(request, out a))
                return;
            _requests.Remove(request);
            a.request = IntPtr.Zero;
            if (texture != IntPtr.Zero)
            {
                a.texture = Texture2D.CreateExternalTexture(width, height, TextureFormat.RGBA32, false, false, texture);
                a.nativeTexture = texture;
                a.width = width;
                a.height = height;
                a.picture_id = picture_id;
            }
            else
            {
                // On failure the key leaves the cache, so the next _loadSprite for it issues a
                // fresh request.
                _cache.Remove(a.key);
            }
            // Copied before clearing, so the sprites of a failed load are still notified with
            // false.
            List<UPJThreadedSprite> sprites = new List<UPJThreadedSprite>(a.sprites);
            if (a.texture == null)
                a.sprites.Clear();
            foreach (UPJThreadedSprite s in sprites)
                s._loaded(a.texture != null);
        }
    }
}
