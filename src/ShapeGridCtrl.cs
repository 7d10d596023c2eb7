/*
 * Draws a grid of line segments as one mesh, with each segment a quad textured by a sprite chosen
 * from the grid size and the retina setting. build fills positions, UVs and indices for horizontal
 * and then vertical segments, and flips each one at random across its line. layoutUpdated fits the
 * size to the layout and rebuilds with the last grid size. The mesh is created once, in Awake or
 * on first access, and destroyed with the component.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
public class ShapeGridCtrl : MonoBehaviour, GSLayoutV2.IHandler
{
    [SerializeField]
    public GSSpriteData spriteBase;
    [SerializeField]
    public Vector2 size = Vector2.one;
    [SerializeField]
    public Rect vertexClipRect = new Rect(0f, 0f, 1f, 1f);

    /// <summary>
    /// Sprite ids looked up by (int)gamesize - 1, one table for retina quality and one for normal;
    /// each has 19 entries, so gamesize must lie between 1 and 19.
    /// </summary>
    [NonSerialized]
    int[] sprites2x = new [] { 70, 68, 71, 58, 62, 59, 74, 49, 64, 75, 66, 69, 63, 73, 65, 67, 72, 61, 60 };
    [NonSerialized]
    int[] sprites1x = new[] { 108, 99, 90, 89, 106, 97, 107, 88, 109, 105, 98, 86, 92, 96, 91, 87, 93, 94, 95 };

    Mesh _mesh;
    /// <summary>
    /// The last size passed to build, which layoutUpdated uses again.
    /// </summary>
    GameUtils.GameSize _gamesize = GameUtils.GameSize._3x3;

    public Mesh mesh
    {
        get
        {
            if (_mesh == null)
                _createMesh();
            return _mesh;
        }
    }

    void Awake()
    {
        _createMesh();
        GetComponent<GSLayoutV2>().handler = this;
    }

    void OnDestroy()
    {
        if(_mesh != null)
        {
            GSUtils.DestroyObject(_mesh);
        }
    }

    public virtual void layoutUpdated(GSLayoutV2 layout)
    {
        // On tablets the grid fills the layout's content size; otherwise the width follows the
        // layout and the height is fixed at 10.78.
        this.size = ScreenUtils.DeviceType == ScreenUtils.TypeOfMobileDevice.Tablet ? 
                new Vector2(layout.cwidth, layout.cheight) :
                new Vector2(layout.cwidth, 10.78f);
        this.build(this._gamesize);
    }

    void _createMesh()
    {
        if (_mesh != null)
            return;

        GetComponent<MeshFilter>().mesh = _mesh = new Mesh();
        _mesh.hideFlags = GSUtils.hideFlags;
        _mesh.name = "ShapeGridCtrl mesh";
    }

    public void build(GameUtils.GameSize gamesize)
    {
        _gamesize = gamesize;
        // _gamesize is already recorded here. Without a valid base sprite the material is cleared
        // and the mesh is left as it was.
        if (this.spriteBase == null || !this.spriteBase.isValid)
        {
            GSUtils.renderer(this).material = null;
            return;
        }

        // A size n splits the area into n+1 cells per side. Each of the n inner lines in each
        // direction is drawn as n+1 quads, one per cell edge.
        int xcount = (int)gamesize + 1;
        int ycount = (int)gamesize + 1;

        // Uses the material of the size-specific sprite for the renderer.
        GSSpriteData gsprite = new GSSpriteData(
            this.spriteBase.collection, 
            GameUtils.isRetinaQuality ? this.sprites2x[(int)gamesize - 1] : this.sprites1x[(int)gamesize - 1]);

        GSUtils.renderer(this).material = gsprite.material;

        Mesh mesh = this.mesh;

        // Cloned so the sprite definition's own arrays are not changed.
        Vector2[] uvs = (gsprite.definition.uvs.Clone() as Vector2[]);
        Vector3[] positions = (gsprite.definition.positions.Clone() as Vector3[]);
        
        // Corners 0 and 3 are read as opposite corners, so only a four-vertex sprite is accepted;
        // otherwise the mesh keeps its previous contents.
        if (uvs.Length != 4 || positions.Length != 4)
        {
            Debug.LogWarning("ShapeGridCtrl wrong vertex count");
            return;
        }

        // Sprite extent: corner 0 gives left and bottom, corner 3 gives right and top.
        float pl = positions[0].x, pr = positions[3].x;
        float pb = positions[0].y, pt = positions[3].y;

        // vertexClipRect is read as fractions of that extent: x and y are start fractions, width
        // and height are end fractions. Example: x 0.25 and width 0.75 on a sprite from -2 to 2
        // give px1 -1 and px2 1.
        float px1 = pl + (pr - pl) * vertexClipRect.x;
        float px2 = pl + (pr - pl) * vertexClipRect.width;

        float py1 = pb + (pt - pb) * vertexClipRect.y;
        float py2 = pb + (pt - pb) * vertexClipRect.height;

        // Each segment has four vertices and six indices; n=3 (xcount=ycount=4) gives 24 segments,
        // 96 vertices and 144 indices.
        int vertexcount = xcount * (ycount - 1) * 4 + ycount * (xcount - 1) * 4;
        int indexcount = (xcount * (ycount - 1) + ycount * (xcount - 1)) * 6;
        Vector3[] vertices = new Vector3[vertexcount];
        Vector2[] outUVs = new Vector2[vertexcount];
        int[] outIndices = new int[indexcount];

        for(int ix = 0; ix < xcount; ++ix)
        {
            for(int iy = 0; iy < ycount; ++iy)
            {
                // Horizontal segments fill the first xcount*(ycount-1) slots, indexed by ix +
                // iy*xcount.
                if(iy < ycount - 1) //horizontal
                {
                    int vertexIndex = (ix + iy * xcount) * 4;

                    // x is the middle of column ix; y is one cell height above the bottom of row
                    // iy, on the line between rows iy and iy+1. With 4 cells and height 8, iy=0
                    // gives y=-2.
                    Vector2 center = new Vector2(
                            ((float)ix / xcount - 0.5f) * this.size.x + 0.5f * this.size.x / xcount,
                            ((float)iy / ycount - 0.5f) * this.size.y + this.size.y / ycount);

                    // Mirrors the sprite's vertical extent about the line for about half the
                    // segments; the choice is made again on every build.
                    float side = UnityEngine.Random.Range(0, 2) == 0 ? 1f : -1f;
                    vertices[vertexIndex] = new Vector3(center.x + px1, center.y + py1 * side, 0f);
                    vertices[vertexIndex + 1] = new Vector3(center.x + px2, center.y + py1 * side, 0f);
                    vertices[vertexIndex + 2] = new Vector3(center.x + px1, center.y + py2 * side, 0f);
                    vertices[vertexIndex + 3] = new Vector3(center.x + px2, center.y + py2 * side, 0f);

                    for (int i = 0; i < 4; ++i)
                        outUVs[vertexIndex + i] = uvs[i];

                    // Two triangles, (0,3,1) and (2,3,0), cover the quad.
                    int indicesIndex = (ix + iy * xcount) * 6;
                    outIndices[indicesIndex] = vertexIndex;
                    outIndices[indicesIndex + 1] = vertexIndex + 3; 
                    outIndices[indicesIndex + 2] = vertexIndex + 1;
                    outIndices[indicesIndex + 3] = vertexIndex + 2;
                    outIndices[indicesIndex + 4] = vertexIndex + 3;
                    outIndices[indicesIndex + 5] = vertexIndex;
                }

                // Vertical segments come after the horizontal block, indexed by iy + ix*ycount.
                if(ix < xcount - 1) //verical
                {
                    int vertexIndex = (iy + ix * ycount) * 4 + xcount * (ycount - 1) * 4;

                    Vector2 center = new Vector2(
                        ((float)ix / xcount - 0.5f) * this.size.x + this.size.x / xcount,
                        ((float)iy / ycount - 0.5f) * this.size.y + 0.5f * this.size.y / ycount);

                    float side = UnityEngine.Random.Range(0, 2) == 0 ? 1f : -1f;

                    // The sprite is turned sideways: its y extent runs across the line in x and
                    // its x extent runs along it in y, so one texture serves both directions.
                    vertices[vertexIndex + 2] = new Vector3(center.x + py2 * side, center.y + px1, 0f);
                    vertices[vertexIndex + 3] = new Vector3(center.x + py2 * side, center.y + px2, 0f);
                    vertices[vertexIndex + 1] = new Vector3(center.x + py1 * side, center.y + px2, 0f);
                    vertices[vertexIndex] = new Vector3(center.x + py1 * side, center.y + px1, 0f);

                    for (int i = 0; i < 4; ++i)
                        outUVs[vertexIndex + i] = uvs[i];

                    int indicesIndex = (iy + ix * ycount) * 6 + xcount * (ycount - 1) * 6;
                    outIndices[indicesIndex] = vertexIndex;
                    outIndices[indicesIndex + 1] = vertexIndex + 3; 
                    outIndices[indicesIndex + 2] = vertexIndex + 1;
                    outIndices[indicesIndex + 3] = vertexIndex + 2;
                    outIndices[indicesIndex + 4] = vertexIndex + 3;
                    outIndices[indicesIndex + 5] = vertexIndex;
                }
            }
        }

        // Triangles are emptied before the vertices are replaced, because Unity refuses a vertex
        // array smaller than what the existing triangles index.
        mesh.triangles = new int[0];

        mesh.vertices = vertices;
        mesh.uv = outUVs;
        mesh.triangles = outIndices;
        mesh.RecalculateNormals();
    }
}
