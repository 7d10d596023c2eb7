/*
 * Builds and owns a runtime mesh and material for a sprite: either a plain four-vertex quad or a
 * 4x4-vertex nine-slice grid, with optional aspect-fit cropping of the texture and a second UV set
 * for a mask texture. Property setters only store the value and raise _isDirty. LateUpdate then
 * rebuilds the whole mesh through _updateMesh, so several changes in one frame cost one rebuild.
 * Awake creates the material from _shader, creates the mesh and builds it once, and OnDestroy
 * destroys both. Assigning texture also resets size to the texture's dimensions divided by 100.
 */
using UnityEngine;
using tk2dLayout;
using GSAssets;
using GSAnchor;

/// <summary>
/// GSSprite is bad because uv_size cannot be greater than 1. Use tk2dSlicedSprite instead
/// </summary>

[AddComponentMenu("[GS]/GS Sprite")]
[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class GSSprite : MonoBehaviour
{
    /// <summary>
    /// fill stretches the whole texture over the quad; fit crops the texture's UVs along one axis
    /// so it keeps its aspect ratio, placed by _fitAnchor.
    /// </summary>
    public enum enFitMode{
        fill = 0,
        fit = 1
    }
	#region members.
	
	private Material    _material;
    private Mesh        _mesh;
    /// <summary>
    /// Set by the property setters and by size; cleared at the start of _updateMesh.
    /// </summary>
    private bool        _isDirty;

	[SerializeField]    private bool    _isSliced9              = false;
    [SerializeField]    private bool    _isSliced9ByTexture     = false;

    /// <summary>
    /// Slice insets in the same units as _size: they offset the inner vertices from each edge, and
    /// divided by the sprite or texture size they give the inner UVs.
    /// </summary>
    [SerializeField]    private float  _slicedLeft             = 0.0f;
    [SerializeField]    private float  _slicedRight            = 0.0f;
    [SerializeField]    private float  _slicedTop              = 0.0f;
    [SerializeField]    private float  _slicedBottom           = 0.0f;


    [SerializeField]    private Color   _color          = Color.white;

    [SerializeField]    private enFitMode _fitMode      = enFitMode.fill;
    /// <summary>
    /// Centre of the cropped UV range along the cropped axis in fit mode, from 0 to 1; the range is
    /// shifted back inside 0..1 when it would overflow.
    /// </summary>
    [SerializeField]    private float     _fitAnchor     = 0.5f;
    [SerializeField]    private Vector2    _size           = new Vector2(1.0f, 1.0f);

    [SerializeField]    private GSSpriteData _mask      = null;

    [SerializeField]    private Shader       _shader    = null;

    /// <summary>
    /// When false, no texture is required for the nine-slice layout, and fit mode leaves the UVs
    /// uncropped.
    /// </summary>
    [SerializeField]    public bool          isTextured  = true;

	#endregion
	
	#region public functions.
	
	/// <summary>
	/// Created on first access if Awake has not done so; stays null when _shader is null.
	/// </summary>
	public Material material
    {
        get
        {
            if(_material == null)   _createMaterial(_shader);            
            return _material;
        }
    }
	
	public Mesh mesh
    {
        get
        {
            if(_mesh == null)       _createMesh();
            return _mesh;
        }
    }

    public Color color
    {
        get
        {
            return _color;
        }
        set
        {
            if(_color == value)     return;
            _color      = value;
            _isDirty    = true;
        }
    }

    public bool isSliced9
    {
        get
        {
            return _isSliced9;
        }
        set
        {
            if(_isSliced9 == value) return;
            _isSliced9   = value;
            _isDirty    = true;
        }
    }

    public bool isSliced9ByTexture
    {
        get
        {
            return _isSliced9ByTexture;
        }
        set
        {
            if(_isSliced9ByTexture == value) return;
            _isSliced9ByTexture   = value;
            _isDirty    = true;
        }
    }

    public float slicedLeft
    {
        get
        {
            return _slicedLeft;
        }
        set
        {
            if(_slicedLeft == value) return;
            _slicedLeft   = value;
            _isDirty    = true;
        }
    }

    public float slicedRight
    {
        get
        {
            return _slicedRight;
        }
        set
        {
            if(_slicedRight == value) return;
            _slicedRight   = value;
            _isDirty    = true;
        }
    }

    public float slicedTop
    {
        get
        {
            return _slicedTop;
        }
        set
        {
            if(_slicedTop == value) return;
            _slicedTop   = value;
            _isDirty    = true;
        }
    }

    public float slicedBottom
    {
        get
        {
            return _slicedBottom;
        }
        set
        {
            if(_slicedBottom == value) return;
            _slicedBottom   = value;
            _isDirty    = true;
        }
    }

    public enFitMode fitMode
    {
        get
        {
            return _fitMode;
        }
        set
        {
            if(_fitMode == value) return;
            _fitMode   = value;
            _isDirty    = true;
        }
    }

    public float fitAnchor
    {
        get
        {
            return _fitAnchor;
        }
        set
        {
            if(_fitAnchor == value) return;
            _fitAnchor   = value;
            _isDirty    = true;
        }
    }

    /// <summary>
    /// Assigning a mask marks the mesh dirty even when the value is unchanged.
    /// </summary>
    public GSSpriteData mask
    {
        get
        {
            return _mask;
        }
        set
        {
            _mask = value;
            _isDirty    = true;
        }
    }

	#endregion

	#region MonoBehaviour functions.
	
	#region Awake OnDestroy.

    private void Awake()
    {
        _createMaterial(_shader);
        _createMesh();
        // _createMesh rebuilds only when _isDirty is set, which is false at Awake, so the first
        // build is forced here.
        _updateMesh();
    }
	
	private void LateUpdate()
    {
        if (_isDirty)   _updateMesh();
    }

    void OnDestroy()
    {
        if (_mesh != null)          GSUtils.DestroyObject(_mesh);
        if (_material != null)      GSUtils.DestroyObject(_material);
    }
	#endregion
	
	#endregion
	
	#region private functions.
	#region mesh.
	
	private void _createMesh()
	{
        // An existing mesh is kept when its vertex count already matches the current mode: 16 for
        // nine-slice, 4 for a plain quad.
        if(_mesh != null) // check for 9slice, delete depricated mesh
            if(_mesh.vertices.Length == (_isSliced9 ? 16 : 4)) return;

        if(_mesh != null)   GSUtils.DestroyObject(_mesh);

        // HideAndDontSave keeps the runtime mesh out of the hierarchy and out of saved scenes,
        // which is why OnDestroy destroys it explicitly.
        GetComponent<MeshFilter>().mesh = _mesh = new Mesh();

        _mesh.hideFlags = HideFlags.HideAndDontSave;
        _mesh.name = "GSSprite mesh";
        updateMesh();
	}

    /// <summary>
    /// Rebuilds now instead of waiting for LateUpdate; force rebuilds even when nothing is dirty.
    /// </summary>
    public void updateMesh(bool force = false)
    {
        if (_isDirty || force)
            _updateMesh();
    }

    private void _updateMesh()
    {
	_isDirty = false;
	bool textureExists = !isTextured || texture != null;
	// Triangles are cleared before new vertices are assigned, so switching from the 16-vertex grid
	// to 4 vertices doesn't leave indices pointing past the new vertex array.
	_mesh.triangles = null;
	
        // The nine-slice layout needs a texture only when isTextured is set; without one, a plain
        // quad is built even if slicing is on.
        if ((_isSliced9) && textureExists)
        {
            Vector2 size = _size;

            // Vertex columns run left to right and rows top to bottom, centred on the origin.
            // Example: size (2, 1) with left and right insets 0.25 gives x positions -1, -0.75,
            // 0.75, 1.
            float[] uvx_arr = {
                (-size.x/2), (-size.x/2 + _slicedLeft),
                (size.x/2 - _slicedRight), (size.x/2)
            };

            float[] uvy_arr = {
                (size.y/2), (size.y/2 - _slicedTop),
                (-size.y/2 + _slicedBottom), (-size.y/2)
            };

            Vector3[] vertices = new Vector3[4 * 4]; // 4 - count of row in topology

            for (int i = 0; i <= 3; ++i)
            {
                for (int j = 0; j <= 3; ++j)
                {
                    // Vertex index is column * 4 + row, so each column's four vertices are
                    // consecutive; the triangle and UV loops rely on this ordering.
                    vertices[i * 4 + j] = new Vector2(uvx_arr[i], uvy_arr[j]);
                }
            }

            Color[] colors = new Color[4 * 4];

            for (int i = 0; i < 4 * 4; i++)
            {
                colors[i] = _color;
            }
            _mesh.vertices  = vertices;
            _mesh.colors = colors;
        }
        else
        {
            // Order: bottom-left, top-left, bottom-right, top-right, matching UV (i, j) at index i
            // * 2 + j below.
            Vector3[] vertices = new[] {
                new Vector3(-_size.x / 2, -_size.y / 2, 0.0f),          //0
                new Vector3(-_size.x / 2, _size.y / 2, 0.0f),           //0 1
                new Vector3(_size.x / 2, -_size.y / 2, 0.0f),           //2 3
                new Vector3(_size.x / 2, _size.y / 2, 0.0f)
            };
            _mesh.vertices  = vertices;

            _mesh.colors = new Color[] { _color, _color, _color, _color };
        }

        if ((_isSliced9) && textureExists) 
        {
            // UV insets are measured against the texture size divided by 100 when slicing by
            // texture, otherwise against the sprite size. Example: a 200-pixel-wide texture gives
            // size.x 2, so slicedLeft 0.5 yields an inner u of 0.25.
            Vector2 size = _isSliced9ByTexture && isTextured ? new Vector2(texture.width / 100.0f, texture.height / 100.0f) : _size;
			float[] uvx_arr = {0, _slicedLeft / size.x, 1 - _slicedRight / size.x, 1};
			float[] uvy_arr = {1, 1 - _slicedTop / size.y, _slicedBottom / size.y, 0};
			
			Vector2[] uvs = new Vector2[4 * 4]; // 4 - count of row in topology
			for (int i = 0; i <= 3; i++)
            {
                for (int j = 0; j <= 3; j++)
                {
                    uvs[i * 4 + j] = new Vector2(uvx_arr[i], uvy_arr[j]);
                }
            }

            int[] triangles = new int[9 * 6];
            for (int i = 0; i < 9; i++)
            {
                // j is the top-left vertex of cell i, whose column is i / 3 and row is i % 3; 4 *
                // column + row equals i + i / 3. Example: cell 4 is column 1, row 1, so j = 5 and
                // the cell uses vertices 5, 6, 9 and 10.
                int j = i + i / 3;

                // Two triangles per cell: j + 1 is the next row down, j + 4 the next column and j
                // + 5 the diagonal corner.
                triangles[i * 6 + 0] = j + 1;
                triangles[i * 6 + 1] = j + 4;
                triangles[i * 6 + 2] = j + 0;
                triangles[i * 6 + 3] = j + 5;
                triangles[i * 6 + 4] = j + 4;
                triangles[i * 6 + 5] = j + 1;
            }
            _mesh.triangles = triangles;
            _mesh.uv    = uvs;
        } 
        else
        {
            Vector2[] uvs = new Vector2[4];
            for (int i = 0; i <= 1; ++i)
            {
                for (int j = 0; j <= 1; ++j)
                    uvs[i * 2 + j] = new Vector2(i, j);
            }

            switch (_fitMode)
            {
			case enFitMode.fit:
				if (isTextured)
				{
					Texture2D tex = texture;
					if (tex != null)
					{
						// Example for the first branch: size (2, 1) over a 100x100 texture gives
						// ratios 2 and 1, so uvSize is 0.25. Anchor 0.5 gives a v range of
						// 0.25..0.75; anchor 0.1 starts it at -0.15, so it is shifted to 0..0.5.
						float textureProportion = (float)tex.width / tex.height;
						float sizeProportion = _size.x / _size.y;

						// Sprite wider than the texture: full width is kept and v is cropped;
						// otherwise full height is kept and u is cropped.
						if (sizeProportion > textureProportion)
						{
							float uvSize = _size.y / _size.x * tex.width / tex.height * 0.5f;
							float uvFrom = _fitAnchor - uvSize;
							float uvTo = _fitAnchor + uvSize;
							if (uvFrom < 0.0f)
							{
								uvTo -= uvFrom;
								uvFrom = 0.0f;
							}
							else if (uvTo > 1.0f)
							{
								uvFrom -= uvTo - 1.0f;
								uvTo = 1.0f;
							}
							uvs[0] = new Vector2(0.0f, uvFrom);
							uvs[1] = new Vector2(0.0f, uvTo);
							uvs[2] = new Vector2(1.0f, uvFrom);
							uvs[3] = new Vector2(1.0f, uvTo);
						}
						else
						{
							float uvSize = _size.x / _size.y * tex.height / tex.width * 0.5f;
							float uvFrom = _fitAnchor - uvSize;
							float uvTo = _fitAnchor + uvSize;
							if (uvFrom < 0.0f)
							{
								uvTo -= uvFrom;
								uvFrom = 0.0f;
							}
							else if (uvTo > 1.0f)
							{
								uvFrom -= uvTo - 1.0f;
								uvTo = 1.0f;
							}
							uvs[0] = new Vector2(uvFrom, 0.0f);
							uvs[1] = new Vector2(uvFrom, 1.0f);
							uvs[2] = new Vector2(uvTo, 0.0f);
							uvs[3] = new Vector2(uvTo, 1.0f);
						}
					}
				}
				break;
            }

            // Triangles 0-3-1 and 2-3-0 cover the quad with the vertex order above.
            _mesh.triangles = new int[] {0, 3, 1, 2, 3, 0};
            _mesh.uv        = uvs;
        }
		
        if (_mask != null && _mask.isValid)
        {            
            // The mask texture is set as _MaskTex on the object's material, and the mask's own UV
            // rectangle is mapped into uv2.
            Texture2D maskTexture = _mask.definition.material.mainTexture as Texture2D;                        
            
            GSUtils.materialOf(this.gameObject).SetTexture("_MaskTex", maskTexture);

            Vector2[] uv = _mask.definition.uvs;
            // Same condition as the geometry branch, so uv2 has 16 entries exactly when the mesh
            // has 16 vertices.
            if (isSliced9 && textureExists)
            {
                float x1 = uv[0].x;
                float x2 = uv[1].x;
                // Insets are turned into mask UVs by multiplying by 100 and dividing by the mask
                // texture size. Example: slicedLeft 0.5 on a 256-wide mask texture moves the inner
                // u by 50/256, about 0.195.
                float[] uvx_arr = {
                    x1, (x1 + (_slicedLeft*100/maskTexture.width)),
                    (x2 - (_slicedRight*100/maskTexture.width)), x2
                };

                float y2 = uv[2].y;
                float y1 = uv[0].y;
                float[] uvy_arr = {
                    y2, (y2 - (_slicedTop*100/maskTexture.height)),
                    (y1 + (_slicedBottom*100/maskTexture.height)), y1
                };

                Vector2[] uvs = new Vector2[4 * 4]; // count of row in topology

                for (int i = 0; i <= 3; ++i)
                {
                    for (int j = 0; j <= 3; ++j)
                    {
                        uvs[i * 4 + j] = new Vector2(uvx_arr[i], uvy_arr[j]);
                    }
                }
                this.mesh.uv2 = uvs;
            }
            else
            {
                this.mesh.uv2 = _mask.get_uvs(false);
            }
        }
        else
        {
            this.mesh.uv2 = null;
        }

        // Bounds are recomputed because the vertices may have changed extent; stale bounds would
        // affect culling.
        _mesh.RecalculateNormals();
        _mesh.RecalculateBounds();
    }

    private void _createMaterial(Shader s)
    {
		// The shader is stored even when a material already exists, but that material keeps its
		// old shader.
		_shader = s;
        if (_material != null)      return;
        if (s == null)
        {
            Debug.LogError("_createMaterial shader is null");
            return;
        }
        _material = new Material(s);
        _material.hideFlags    = HideFlags.HideInInspector;
        _material.name          = "GSSprite.material";

        GSUtils.renderer(this).material = _material;
    }
    #endregion
    #endregion
	#region public_funcyions.

    public Texture2D texture
    {
        get
        {
			Material mat = GSUtils.renderer(this).material;
			return mat == null ? null : mat.mainTexture as Texture2D;
        }
        set
        {
			Material mat = GSUtils.materialOf(gameObject);
			// Without a material there is nothing to hold the texture, so the size is left
			// unchanged.
			if(mat == null)
			{
				Debug.Log("First set shader!");
				return;
			}			
			mat.mainTexture = value;
			
			Debug.LogError("Size invoke");
			
			// Example: a 256x128 texture sets size (2.56, 1.28) and marks the mesh dirty; a null
			// texture collapses the size to zero.
			size = value == null ? Vector2.zero : new Vector2(value.width / 100.0f, value.height / 100.0f);
        }
    }

    public Shader shader
    {
        get
        {
            return _shader;
        }
    }

    public Vector2 size
    {
        get
        {
            return _size;
        }
        set
        {
            _size = value;
            _isDirty = true;
        }
    }

	#endregion
}
