/*
 * Wraps a native handle that is passed to and from TALNOZOPlugin calls, giving typed access to a
 * JSON-like tree. settings and create obtain root handles, the indexers and add return child
 * wrappers, and the as* properties read or write the value at the handle. Only wrappers made by
 * create own their handle, which the finalizer or reset releases through talnozoContentEnd.
 * Children, settings roots and zero wrappers release nothing.
 */
using System;

public class EBRJson
{
    public EBRJson(IntPtr content)
    {
        _content = content;
    }

    public static EBRJson settings(string path)
    {
        return new EBRJson(TALNOZOPlugin.talnozoContentConfig(path));
    }

    public static EBRJson zero()
    {
        return new EBRJson(IntPtr.Zero);
    }

    /// <summary>
    /// sj is passed straight to talnozoContentBegin; marking the result as a buffer is what lets
    /// the finalizer and reset release it.
    /// </summary>
    public static EBRJson create(string sj = null)
    {
        var result = new EBRJson(TALNOZOPlugin.talnozoContentBegin(sj));
        result._isBuffer = true;
        return result;
    }
    /// <summary>
    /// Runs on the garbage collector's finalizer thread; a wrapper that is not a buffer releases
    /// nothing here.
    /// </summary>
    ~EBRJson()
    {
        if(_isBuffer)
            TALNOZOPlugin.talnozoContentEnd(_content);
    }

    bool _isBuffer = false;
    public IntPtr content { get { return _content; } }
    public void reset()
    {
        // A buffer wrapper frees its buffer here, so nothing is left for the finalizer.
        if (_isBuffer)
            TALNOZOPlugin.talnozoContentEnd(_content);
        // Clearing the flag and the handle makes a second reset, or the later finalizer, a no-op,
        // and makes empty report true.
        _isBuffer = false;
        _content = IntPtr.Zero;
    }
    public string buildString()
    {
        // A zero handle returns String.Empty without calling into the plugin.
        if (_content == IntPtr.Zero)
            return String.Empty;
        return TALNOZOPlugin.talnozoContentCreate(_content);
    }
    public void copyFrom(EBRJson j)
    {
        TALNOZOPlugin.talnozoContentCopy(_content, j._content);
    }
    /// <summary>
    /// empty checks the handle locally, while isNull and the other type tests ask the plugin about
    /// the value at the handle.
    /// </summary>
    public bool empty { get { return _content == IntPtr.Zero; } }
    public bool isNull { get { return TALNOZOPlugin.talnozoContentIsNull(_content); } }
    public bool isObject { get { return TALNOZOPlugin.talnozoContentIsObject(_content); } }
    public bool isArray { get { return TALNOZOPlugin.talnozoContentIsArray(_content); } }
    public bool isString { get { return TALNOZOPlugin.talnozoContentIsString(_content); } }
    public EBRJson this[string name]
    {
        get { return new EBRJson(TALNOZOPlugin.talnozoContentChildName(_content, name));}
    }
    public EBRJson this[int index]
    {
        get { return new EBRJson(TALNOZOPlugin.talnozoContentChildIndex(_content, index));}        
    }

    public string asString
    {
        get { return TALNOZOPlugin.talnozoContentString(_content);}
        set { TALNOZOPlugin.talnozoContentSetString(_content, value);}
    }
    public int asInt
    {
        get { return TALNOZOPlugin.talnozoContentInt(_content);}
        set { TALNOZOPlugin.talnozoContentSetInt(_content, value);}
    }
    public double asDouble
    {
        get { return TALNOZOPlugin.talnozoContentDouble(_content);}
        set { TALNOZOPlugin.talnozoContentSetDouble(_content, value);}
    }
    public float asFloat
    {
        // Float access goes through the double accessors, and the getter narrows, so a stored 0.1
        // reads back as the nearest float to 0.1.
        get { return (float)TALNOZOPlugin.talnozoContentDouble(_content); }
        set { TALNOZOPlugin.talnozoContentSetDouble(_content, value); }
    }
    public bool asBool
    {
        // Read through the integer accessor, so any nonzero value, e.g. 1 or -3, is true; there is
        // no setter, so booleans are written with asInt.
        get { return (TALNOZOPlugin.talnozoContentInt(_content) == 0 ? false : true);}
    }
    public int count { get { return TALNOZOPlugin.talnozoContentCount(_content); } }
    public EBRJson add()
    {
        return new EBRJson(TALNOZOPlugin.talnozoContentChildAdd(_content));
    }
    IntPtr _content = IntPtr.Zero;
}
