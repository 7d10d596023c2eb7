// Stand-in for UnityEngine's Texture, Texture2D, Sprite and GL (Unity does not run here): blank images
// that only know their size.
namespace UnityEngine
{
    public enum TextureFormat { RGBA32 = 4 }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }

        // A texture made by native code; here it only knows its size.
        public static Texture2D CreateExternalTexture(int width, int height, TextureFormat format, bool mipChain, bool linear, System.IntPtr nativeTex) =>
            new Texture2D(width, height);
    }

    public sealed class Sprite : Object
    {
        Sprite() { }

        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) =>
            new Sprite { texture = texture, rect = rect, name = texture != null ? texture.name : "" };
    }

    // GL.IssuePluginEvent calls the native render callback with the event id, as the render thread would.
    public static class GL
    {
        public static unsafe void IssuePluginEvent(System.IntPtr callback, int eventID)
        {
            ((delegate* unmanaged<int, void>)callback)(eventID);
        }
    }
}
