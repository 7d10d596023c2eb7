// Stand-in for UnityEngine's Renderer, MeshRenderer, Material and Shader (Unity does not run here):
// materials hold their shader and named properties as data; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> Known = new Dictionary<string, Shader>();

        Shader() { }

        public static Shader Find(string name)
        {
            if (!Known.TryGetValue(name, out var s)) Known[name] = s = new Shader { name = name };
            return s;
        }
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> _props;
        internal Object owner; // the Renderer whose own instance this is

        public Material(Shader shader) { this.shader = shader; _props = new Dictionary<string, object>(); }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            _props = new Dictionary<string, object>(source._props);
        }

        public Shader shader { get; set; }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }

        public void SetFloat(string name, float value) => _props[name] = value;
        public float GetFloat(string name) => _props.TryGetValue(name, out var v) && v is float f ? f : 0f;
        public void SetColor(string name, Color value) => _props[name] = value;
        public Color GetColor(string name) => _props.TryGetValue(name, out var v) && v is Color c ? c : Color.white;
        public void SetTexture(string name, Texture value) => _props[name] = value;
        public Texture GetTexture(string name) => _props.TryGetValue(name, out var v) ? v as Texture : null;
    }

    public class Renderer : Component
    {
        Material _material;

        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get => _material; set => _material = value; }

        // The first read gives this renderer its own copy of a material it shares; a material made by
        // code and assigned here with no owner yet becomes this renderer's own.
        public Material material
        {
            get
            {
                if (_material != null && !ReferenceEquals(_material.owner, this))
                    _material = new Material(_material) { name = _material.name + " (Instance)", owner = this };
                return _material;
            }
            set
            {
                _material = value;
                if (value is not null && value.owner is null) value.owner = this;
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }
}
