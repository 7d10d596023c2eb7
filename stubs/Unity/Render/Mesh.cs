// Stand-in for UnityEngine's Mesh and MeshFilter (Unity does not run here): the geometry is kept as
// data, nothing is drawn. Getters hand out copies and setters copy, as in Unity.
using System;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        Vector3[] _vertices = new Vector3[0], _normals = new Vector3[0];
        Vector2[] _uv = new Vector2[0], _uv2 = new Vector2[0];
        Color[] _colors = new Color[0];
        int[] _triangles = new int[0];
        internal Object owner; // the MeshFilter whose own instance this is

        public Bounds bounds { get; set; }

        public Vector3[] vertices
        {
            get => (Vector3[])_vertices.Clone();
            set
            {
                value ??= new Vector3[0];
                foreach (int i in _triangles)
                    if (i >= value.Length)
                    {
                        Debug.LogError("Mesh.vertices is too small. The supplied vertex array has less vertices than are referenced by the triangles array.");
                        return;
                    }
                int n = value.Length;
                if (n != _vertices.Length)
                {
                    // The other vertex channels follow the new vertex count.
                    if (_normals.Length > 0) Array.Resize(ref _normals, n);
                    if (_uv.Length > 0) Array.Resize(ref _uv, n);
                    if (_uv2.Length > 0) Array.Resize(ref _uv2, n);
                    if (_colors.Length > 0) Array.Resize(ref _colors, n);
                }
                _vertices = (Vector3[])value.Clone();
            }
        }

        public Vector3[] normals { get => (Vector3[])_normals.Clone(); set => Channel(ref _normals, value, "normals"); }
        public Vector2[] uv { get => (Vector2[])_uv.Clone(); set => Channel(ref _uv, value, "uv"); }
        public Vector2[] uv2 { get => (Vector2[])_uv2.Clone(); set => Channel(ref _uv2, value, "uv2"); }
        public Color[] colors { get => (Color[])_colors.Clone(); set => Channel(ref _colors, value, "colors"); }

        public int[] triangles
        {
            get => (int[])_triangles.Clone();
            // Unity's setter also rejects an index count that is not a multiple of 3 and logs an
            // error; this one accepts any count, and RecalculateNormals then skips the one or two
            // indices left over.
            set
            {
                value ??= new int[0];
                foreach (int i in value)
                    if (i < 0 || i >= _vertices.Length)
                    {
                        Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices. IndexCount: "
                                       + value.Length + ", VertexCount: " + _vertices.Length);
                        return;
                    }
                _triangles = (int[])value.Clone();
                RecalculateBounds();
            }
        }

        void Channel<T>(ref T[] field, T[] value, string what)
        {
            value ??= new T[0];
            if (value.Length != 0 && value.Length != _vertices.Length)
            {
                Debug.LogError("Mesh." + what + " is out of bounds. The supplied array needs to be the same size as the Mesh.vertices array.");
                return;
            }
            field = (T[])value.Clone();
        }

        public void RecalculateBounds()
        {
            if (_vertices.Length == 0) { bounds = new Bounds(Vector3.zero, Vector3.zero); return; }
            Vector3 min = _vertices[0], max = _vertices[0];
            foreach (var v in _vertices)
            {
                min = new Vector3(Math.Min(min.x, v.x), Math.Min(min.y, v.y), Math.Min(min.z, v.z));
                max = new Vector3(Math.Max(max.x, v.x), Math.Max(max.y, v.y), Math.Max(max.z, v.z));
            }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        public void RecalculateNormals()
        {
            var n = new Vector3[_vertices.Length];
            for (int t = 0; t + 2 < _triangles.Length; t += 3)
            {
                Vector3 a = _vertices[_triangles[t]], e1 = _vertices[_triangles[t + 1]] - a, e2 = _vertices[_triangles[t + 2]] - a;
                var c = new Vector3(e1.y * e2.z - e1.z * e2.y, e1.z * e2.x - e1.x * e2.z, e1.x * e2.y - e1.y * e2.x);
                for (int k = 0; k < 3; k++) n[_triangles[t + k]] += c;
            }
            for (int i = 0; i < n.Length; i++)
            {
                float m = (float)Math.Sqrt(n[i].x * n[i].x + n[i].y * n[i].y + n[i].z * n[i].z);
                n[i] = m > 1e-12f ? n[i] / m : Vector3.zero;
            }
            _normals = n;
        }

        internal Mesh Instance(Object newOwner) => new Mesh
        {
            name = name + " Instance", _vertices = _vertices, _normals = _normals, _uv = _uv, _uv2 = _uv2,
            _colors = _colors, _triangles = _triangles, bounds = bounds, owner = newOwner
        };
    }

    public sealed class MeshFilter : Component
    {
        Mesh _mesh;

        public Mesh sharedMesh { get => _mesh; set => _mesh = value; }

        // The first read gives this filter its own copy of a mesh it shares (a new empty one if none);
        // a mesh made by code and assigned here with no owner yet becomes this filter's own.
        public Mesh mesh
        {
            get
            {
                if (_mesh == null) _mesh = new Mesh { owner = this };
                else if (!ReferenceEquals(_mesh.owner, this)) _mesh = _mesh.Instance(this);
                return _mesh;
            }
            set
            {
                _mesh = value;
                if (value is not null && value.owner is null) value.owner = this;
            }
        }
    }
}
