/*
 * Builds a mesh that fades from _color at its bottom edge to transparent at _clippingSize above
 * it, with an optional mask texture mapped onto the same grid. It rebuilds on Start and on every
 * layout update.
 */
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
[ExecuteInEditMode]
public class MaskedGradient : MonoBehaviour, GSLayoutV2.IHandler
{
    [SerializeField]
    Vector2 _size = Vector2.one;
    [SerializeField]
    Color _color = Color.white;
    [SerializeField]
    float _clippingSize = 0.5f;
    [SerializeField]
    GSSpriteData _mask;
    [SerializeField]
    Shader _shader;
    [SerializeField]
    float _slicedSize;
    Material _material;
    Mesh _mesh;

    #region GSLayoutV2.IHandler
    /// <summary>
    /// A layout on this object sets the mesh size. Any other layout sets the fade height to its
    /// height plus 0.5.
    /// </summary>
    public virtual void layoutUpdated(GSLayoutV2 layout)
    {
        if (layout.gameObject == gameObject)
        {
            _size = new Vector2(layout.cwidth, layout.cheight);
            _build();
        }
        else
        {
            _clippingSize = layout.cheight + 0.5f;
            _build();
        }
    }
    #endregion

    void Start()
    {
        _build();
    }
    void OnDestroy()
    {
        GSUtils.DestroyObject(_material);
        GSUtils.DestroyObject(_mesh);
    }
    /// <summary>
    /// Does nothing without a shader. Each call replaces the material and mesh completely.
    /// </summary>
    public void _build()
    {
        if (_shader == null)
        {
            return;
        }
        // The material and mesh of an earlier build are released before new ones are made.
        GSUtils.DestroyObject(_material);
        _material = new Material(_shader);
        _material.hideFlags = HideFlags.HideAndDontSave;
        _material.name = "MaskedGradient.material";
        GSUtils.renderer(this).material = _material;
        GSUtils.DestroyObject(_mesh);
        GetComponent<MeshFilter>().mesh = _mesh = new Mesh();
        _mesh.hideFlags = HideFlags.HideAndDontSave;
        _mesh.name = "MaskedGradient.mesh";
        Color transparent = new Color(0.0F, 0.0F, 0.0F, 0.0F);

        Color[] colors = new Color[12];

        // Each of the four columns has three rows: full colour at the bottom, a partial blend at
        // the sliced row and transparent at the clip row. With a slice of 0.1 and a clip of 0.5,
        // the middle row is 20% of the way to transparent.
        for (int ii = 0; ii < 4; ii++)
        {
            colors[ii * 3] = _color;
            colors[ii * 3 + 1] = Color.Lerp(_color, transparent, _slicedSize/_clippingSize);
            colors[ii * 3 + 2] = transparent;
        }

        // Columns are the two edges plus two points inset by _slicedSize. Rows are the bottom,
        // bottom plus the slice and bottom plus the clip. The vertex index is column * 3 + row.
        float[] xValues = new float[] { -_size.x * 0.5f, -_size.x * 0.5f + _slicedSize, _size.x * 0.5f - _slicedSize, _size.x * 0.5f };
        float[] yValues = new float[] { -_size.y * 0.5f, -_size.y * 0.5f + _slicedSize, -_size.y * 0.5f + _clippingSize };
        Vector3[] vertices = new Vector3[12];

        for (int ii = 0; ii < 4; ii++)
        {
            for (int jj = 0; jj < 3; jj++)
            {
                vertices[ii * 3 + jj] = new Vector3(xValues[ii], yValues[jj], 0.0F);
            }
        }



        _mesh.vertices = vertices;
        _mesh.colors = colors;

        int[] triangles = new int[36];

        // Builds six quads, three columns by two row bands, each as two triangles. For a
        // bottom-left index s, +1 is the vertex above, +3 the next column and +4 the diagonal; for
        // example, s = 3 gives (3,7,4) and (6,7,3).
        for (int ii = 0; ii < 3; ii++)
        {
            for (int jj = 0; jj < 2; jj++)
            {
                int iSquare = (jj) + (ii) * 3;
                int iTriangle = (jj + ii * 2) * 6;

                triangles[iTriangle] = iSquare;
                triangles[iTriangle + 1] = iSquare + 4;
                triangles[iTriangle + 2] = iSquare + 1;
                triangles[iTriangle + 3] = iSquare + 3;
                triangles[iTriangle + 4] = iSquare + 4;
                triangles[iTriangle + 5] = iSquare;
            }
        }

        _mesh.triangles = triangles;

        if (_mask != null && _mask.isValid)
        {
            Texture2D maskTexture = (_mask.definition.material.mainTexture as Texture2D);
            _material.SetTexture("_MaskTex", maskTexture);
            float minX = _mask.definition.uvs[0].x;
            float maxX = _mask.definition.uvs[1].x;
            float minY = _mask.definition.uvs[0].y;

            // Inset offsets become UV offsets by multiplying by 100 and dividing by the texture
            // size in pixels. For example, 0.1 on a 256-pixel-wide mask gives about 0.039.
            float[] u = new float[] { minX, minX + _slicedSize * 100.0f / maskTexture.width, maxX - _slicedSize * 100.0f / maskTexture.width, maxX };
            float[] v = new float[] { minY, minY + _slicedSize * 100.0f / maskTexture.height, minY + _clippingSize * 100.0f / maskTexture.height };
            Vector2[] uv = new Vector2[12];
            for (int ii = 0; ii < 4; ii++)
            {
                for (int jj = 0; jj < 3; jj++)
                {
                    uv[ii * 3 + jj] = new Vector2(u[ii], v[jj]);
                }
            }
            _mesh.uv = uv;
        }

        _mesh.RecalculateNormals();
    }
}
