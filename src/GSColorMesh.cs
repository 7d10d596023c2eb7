/*
 * Builds a flat rectangle mesh, size units across and centred on the origin, and colours it
 * through its four vertex colours. The component owns this mesh: it is created on the first build,
 * reused when the size changes, and destroyed with the component.
 */
using UnityEngine;

/// <summary>
/// A quad of one colour, size in units, centred on the object; the colour is in the vertex colours.
/// </summary>
[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class GSColorMesh : MonoBehaviour
{
    [SerializeField] private Color _color = Color.white;
    [SerializeField] private Vector2 _size = new Vector2(1.0f, 1.0f);

    private Mesh _mesh;

    public Color color
    {
        get { return _color; }
        set
        {
            _color = value;
            // Before Awake there is no mesh; the colour is stored and applied when Awake builds
            // the mesh.
            if (_mesh != null) _mesh.colors = new Color[] { _color, _color, _color, _color };
        }
    }

    public Vector2 size
    {
        get { return _size; }
        set
        {
            _size = value;
            _updateMesh();
        }
    }

    void Awake()
    {
        _updateMesh();
    }

    void OnDestroy()
    {
        // The mesh is created in code, so it has to be destroyed along with the component.
        if (_mesh != null) Destroy(_mesh);
    }

    private void _updateMesh()
    {
        if (_mesh == null)
        {
            GetComponent<MeshFilter>().mesh = _mesh = new Mesh();
            _mesh.hideFlags = GSUtils.hideFlags;
            _mesh.name = "GSColorMesh mesh";
        }
        // Bottom-left, top-left, bottom-right, top-right, as in GSSprite.
        _mesh.triangles = null;
        // Triangles were cleared just before this, so the old indices are never checked against
        // the new vertex array.
        _mesh.vertices = new[] {
            new Vector3(-_size.x / 2, -_size.y / 2, 0.0f),
            new Vector3(-_size.x / 2, _size.y / 2, 0.0f),
            new Vector3(_size.x / 2, -_size.y / 2, 0.0f),
            new Vector3(_size.x / 2, _size.y / 2, 0.0f)
        };
        _mesh.colors = new Color[] { _color, _color, _color, _color };
        // Two triangles, 0-3-1 and 2-3-0, over the four vertices above cover the whole quad.
        _mesh.triangles = new int[] { 0, 3, 1, 2, 3, 0 };
        // Bounds are recalculated so culling uses the new size; for example, size (2, 1) puts the
        // corners at ±1, ±0.5.
        _mesh.RecalculateBounds();
    }
}
