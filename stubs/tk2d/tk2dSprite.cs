// Stand-in for 2D Toolkit's sprites, text mesh and sprite animator (the asset is not available):
// plain data holders, nothing is drawn; bounds come from the sprite definition's size.
using UnityEngine;

public class tk2dBaseSprite : MonoBehaviour
{
    public enum Anchor { LowerLeft, LowerCenter, LowerRight, MiddleLeft, MiddleCenter, MiddleRight, UpperLeft, UpperCenter, UpperRight }

    [SerializeField] tk2dSpriteCollectionData collection;
    [SerializeField] int _spriteId;
    [SerializeField] Color _color = Color.white;
    [SerializeField] Vector3 _scale = Vector3.one;

    public tk2dSpriteCollectionData Collection { get { return collection; } }
    public int spriteId { get { return _spriteId; } set { _spriteId = value; } }
    public Color color { get { return _color; } set { _color = value; } }
    public Vector3 scale { get { return _scale; } set { _scale = value; } }
    public tk2dSpriteDefinition CurrentSprite { get { return collection == null ? null : collection.spriteDefinitions[_spriteId]; } }

    public void SetSprite(tk2dSpriteCollectionData newCollection, int newSpriteId)
    {
        collection = newCollection;
        _spriteId = newSpriteId;
    }

    public void SetSprite(tk2dSpriteCollectionData newCollection, string spriteName)
    {
        SetSprite(newCollection, newCollection.GetSpriteIdByName(spriteName));
    }

    // Local bounds: the sprite's size times scale (sliced sprites: their dimensions).
    public virtual Bounds GetBounds()
    {
        Bounds b = CurrentSprite.GetBounds();
        return Scaled(b.center, b.size);
    }

    protected Bounds Scaled(Vector3 center, Vector3 size)
    {
        return new Bounds(new Vector3(center.x * _scale.x, center.y * _scale.y, center.z * _scale.z),
            new Vector3(size.x * Mathf.Abs(_scale.x), size.y * Mathf.Abs(_scale.y), size.z * Mathf.Abs(_scale.z)));
    }
}

public class tk2dSprite : tk2dBaseSprite
{
}

public class tk2dSlicedSprite : tk2dBaseSprite
{
    public float borderLeft = 0.2f;
    public float borderRight = 0.2f;
    [SerializeField] Vector2 _dimensions = new Vector2(50, 50);

    // Size in pixels of the sprite's texels, centred on the object.
    public Vector2 dimensions { get { return _dimensions; } set { _dimensions = value; } }

    public override Bounds GetBounds()
    {
        Vector2 texel = CurrentSprite == null ? new Vector2(0.01f, 0.01f) : CurrentSprite.texelSize;
        return Scaled(Vector3.zero, new Vector3(_dimensions.x * texel.x, _dimensions.y * texel.y, 0));
    }
}

public class tk2dClippedSprite : tk2dBaseSprite
{
    [SerializeField] Rect _clipRect = new Rect(0, 0, 1, 1);

    // The visible part of the sprite, as fractions of its width and height from the lower left.
    public Rect ClipRect { get { return _clipRect; } set { _clipRect = value; } }

    public override Bounds GetBounds()
    {
        Bounds b = base.GetBounds();
        Vector3 min = b.min, size = b.size;
        Bounds r = new Bounds();
        r.min = new Vector3(min.x + size.x * _clipRect.xMin, min.y + size.y * _clipRect.yMin, min.z);
        r.max = new Vector3(min.x + size.x * _clipRect.xMax, min.y + size.y * _clipRect.yMax, b.max.z);
        return r;
    }
}

public class tk2dTextMesh : MonoBehaviour
{
    // Characters per line for word wrap (no font metrics here); 0 leaves the text as it is.
    public int wordWrapWidth;

    public string FormatText(string unformattedString)
    {
        if (wordWrapWidth <= 0 || unformattedString == null)
        {
            return unformattedString;
        }
        var sb = new System.Text.StringBuilder();
        int lineStart = 0, lastSpace = -1;
        foreach (char c in unformattedString)
        {
            if (c == '\n')
            {
                lineStart = sb.Length + 1;
                lastSpace = -1;
            }
            else if (c != ' ' && sb.Length - lineStart >= wordWrapWidth && lastSpace > lineStart)
            {
                sb[lastSpace] = '\n';
                lineStart = lastSpace + 1;
                lastSpace = -1;
            }
            if (c == ' ')
            {
                lastSpace = sb.Length;
            }
            sb.Append(c);
        }
        return sb.ToString();
    }
}

public class tk2dSpriteAnimator : MonoBehaviour
{
    // Seconds the current clip has played (there are no clips here, so it only counts time).
    public float ClipTimeSeconds { get; private set; }

    public virtual void LateUpdate()
    {
        UpdateAnimation(Time.deltaTime);
    }

    public void UpdateAnimation(float deltaTime)
    {
        ClipTimeSeconds += deltaTime;
    }
}
