// Stand-in for 2D Toolkit's sprite collection and sprite definition (the asset is not available):
// plain data holders; a collection can be built in code from sprite names and pixel sizes.
using UnityEngine;

[System.Serializable]
public class tk2dSpriteDefinition
{
    public enum FlipMode { None }

    public string name;
    public Vector3[] boundsData = new Vector3[2];
    public Vector3[] untrimmedBoundsData = new Vector3[2];
    public Vector2 texelSize = new Vector2(0.01f, 0.01f);
    public Vector3[] positions = new Vector3[0];
    public Vector2[] uvs = new Vector2[0];
    public int[] indices = new int[0];
    public Material material;
    public Material materialInst;
    public FlipMode flipped;

    public tk2dSpriteDefinition()
    {
    }

    // A quad centred on the origin, pixelSize pixels at 100 pixels per unit, showing the whole texture.
    public tk2dSpriteDefinition(string name, Vector2 pixelSize, Material material)
    {
        this.name = name;
        this.material = materialInst = material;
        float w = pixelSize.x * texelSize.x, h = pixelSize.y * texelSize.y;
        positions = new[] { new Vector3(-w / 2, -h / 2, 0), new Vector3(w / 2, -h / 2, 0), new Vector3(-w / 2, h / 2, 0), new Vector3(w / 2, h / 2, 0) };
        uvs = new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1) };
        indices = new[] { 0, 3, 1, 2, 3, 0 };
        boundsData = new[] { Vector3.zero, new Vector3(w, h, 0) };
        untrimmedBoundsData = new[] { Vector3.zero, new Vector3(w, h, 0) };
    }

    public Bounds GetBounds()
    {
        return new Bounds(boundsData[0], boundsData[1]);
    }

    public Bounds GetUntrimmedBounds()
    {
        return new Bounds(untrimmedBoundsData[0], untrimmedBoundsData[1]);
    }
}

public class tk2dSpriteCollectionData : MonoBehaviour
{
    public tk2dSpriteDefinition[] spriteDefinitions = new tk2dSpriteDefinition[0];

    public int GetSpriteIdByName(string name, int defaultValue = 0)
    {
        for (int i = 0; i < spriteDefinitions.Length; i++)
        {
            if (spriteDefinitions[i] != null && spriteDefinitions[i].name == name)
            {
                return i;
            }
        }
        return defaultValue;
    }

    public tk2dSpriteDefinition GetSpriteDefinition(string name)
    {
        int id = GetSpriteIdByName(name, -1);
        return id == -1 ? null : spriteDefinitions[id];
    }
}
