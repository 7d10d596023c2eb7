/*
 * Builds a mesh that fills the space between an outer rectangle (tl, br) and an inner selection
 * rectangle in colorFill, leaving the inner one open. updateMesh creates the mesh on first use and
 * rebuilds every vertex on each call; OnDestroy frees it.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(MeshFilter))]
public class SelectionRectangle : MonoBehaviour
{
    Mesh _mesh;
    Vector3[] _vertices = new Vector3[8];
    Color[] _colors = new Color[8];

    /// <summary>
    /// Eight triangles, two per side, join outer vertices 0-3 to inner vertices 4-7 and form a
    /// frame; the inner quad gets no triangles.
    /// </summary>
    int[] _triangles = 
    {
        0, 5, 4, 
        0, 1, 5, 
        1, 6, 5,
        1, 2, 6,
        2, 7, 6,
        2, 3, 7,
        3, 4, 7,
        3, 0, 4
    };

    [NonSerialized]
    public Color colorFill = new Color(0f, 0f, 0f, 0.7f);

    void OnDestroy()
    {
        GSUtils.DestroyObject(_mesh);
    }

    public void updateMesh(Vector2 tl, Vector2 br, Vector2 vfrom, Vector2 vto)
    {
        if (_mesh == null)
        {
            GetComponent<MeshFilter>().mesh = _mesh = new Mesh();
            _mesh.hideFlags = GSUtils.hideFlags;
        }

        Vector2 b = vfrom;
        Vector2 e = vto;

        // Orders the drag corners so vfrom is the left and top (larger y) corner and vto the right
        // and bottom one, whatever way the drag went. Example: from (5,1) to (2,4) gives vfrom
        // (2,4) and vto (5,1).
        vfrom = new Vector2(b.x < e.x ? b.x : e.x, b.y < e.y ? e.y : b.y);
        vto = new Vector2(b.x < e.x ? e.x : b.x, b.y < e.y ? b.y : e.y);

        _vertices[0] = new Vector3(tl.x, br.y, 0f);
        _vertices[1] = new Vector3(tl.x, tl.y, 0f);
        _vertices[2] = new Vector3(br.x, tl.y, 0f);
        _vertices[3] = new Vector3(br.x, br.y, 0f);

        _vertices[4] = new Vector3(vfrom.x, vto.y, 0f);
        _vertices[5] = new Vector3(vfrom.x, vfrom.y, 0f);
        _vertices[6] = new Vector3(vto.x, vfrom.y, 0f);
        _vertices[7] = new Vector3(vto.x, vto.y, 0f);

        for (uint i = 0U; i < 8U; ++i)
            _colors[i] = colorFill;

        _mesh.vertices = _vertices;
        _mesh.colors = _colors;
        _mesh.triangles = _triangles;
        _mesh.RecalculateBounds();
        _mesh.RecalculateNormals();
    }
}
