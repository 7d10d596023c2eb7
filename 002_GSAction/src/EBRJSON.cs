using System;

/// <summary>
/// Wraps a handle into the native plugin's JSON data; only instances made by create() free their
/// buffer when collected.
/// </summary>
public class EBRJson
{
    public EBRJson(IntPtr content)
    {
        _content = content;
    }

    public static EBRJson settings(string path)
    {
        return new EBRJson(EBRPlugin.ebrContentConfig(path));
    }

    /// <summary>
    /// Empty handle: empty is true and buildString returns an empty string.
    /// </summary>
    public static EBRJson zero()
    {
        return new EBRJson(IntPtr.Zero);
    }

    public static EBRJson create(string sj)
    {
        var result = new EBRJson(EBRPlugin.ebrContentBegin(sj));
        result._isBuffer = true;
        return result;
    }
    /// <summary>
    /// Children, settings and copies do not free anything; only the owning buffer does, so children
    /// must not be used after their root is collected.
    /// </summary>
    ~EBRJson()
    {
        if(_isBuffer)
            EBRPlugin.ebrContentEnd(_content);
    }

    bool _isBuffer = false;
    public IntPtr content { get { return _content; } }
    public void reset()
    {
        // Drops the handle without freeing it, so a buffer wrapper will then pass zero to
        // ebrContentEnd when collected.
        _content = IntPtr.Zero;
    }
    public string buildString()
    {
        if (_content == IntPtr.Zero)
            return String.Empty;
        return EBRPlugin.ebrContentCreate(_content);
    }
    public void copyFrom(EBRJson j)
    {
        EBRPlugin.ebrContentCopy(_content, j._content);
    }
    public bool empty { get { return _content == IntPtr.Zero; } }
    public bool isNull { get { return EBRPlugin.ebrContentIsNull(_content); } }
    public bool isObject { get { return EBRPlugin.ebrContentIsObject(_content); } }
    public bool isArray { get { return EBRPlugin.ebrContentIsArray(_content); } }
    public bool isString { get { return EBRPlugin.ebrContentIsString(_content); } }
    public EBRJson this[string name]
    {
        get { return new EBRJson(EBRPlugin.ebrContentChildName(_content, name));}
    }
    public EBRJson this[int index]
    {
        get { return new EBRJson(EBRPlugin.ebrContentChildIndex(_content, index));}        
    }

    public string asString
    {
        get { return EBRPlugin.ebrContentString(_content);}
        set { EBRPlugin.ebrContentSetString(_content, value);}
    }
    public int asInt
    {
        get { return EBRPlugin.ebrContentInt(_content);}
        set { EBRPlugin.ebrContentSetInt(_content, value);}
    }
    public double asDouble
    {
        get { return EBRPlugin.ebrContentDouble(_content);}
        set { EBRPlugin.ebrContentSetDouble(_content, value);}
    }
    public float asFloat
    {
        get { return (float)EBRPlugin.ebrContentDouble(_content); }
        set { EBRPlugin.ebrContentSetDouble(_content, (double)value); }
    }
    public bool asBool
    {
        // Any nonzero integer value reads as true.
        get { return (EBRPlugin.ebrContentInt(_content) == 0 ? false : true);}
    }
    public int count { get { return EBRPlugin.ebrContentCount(_content); } }
    public EBRJson add()
    {
        return new EBRJson(EBRPlugin.ebrContentChildAdd(_content));
    }
    IntPtr _content = IntPtr.Zero;
}
