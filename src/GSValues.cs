using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// Holds loosely typed values under string keys, and the dictionary is created on the first setat.
/// getat uses an as cast, so a value of the wrong reference type comes back null, while getats
/// unboxes and throws on a type mismatch. setat returns the object so calls can be chained.
/// </summary>
public class GSValues {
	[System.NonSerialized]
	public Dictionary<string, System.Object> values;

	public GSValues() { 
	}

	public T getat<T>(string key, T def = null) where T : class {
		if(this.values == null) {
			return  def;
		}
		if(!this.values.ContainsKey(key)) {
			return def;
		}
		// A missing key returns def, but a stored value of another type returns null, not def.
		return this.values[key] as T;
	}

	public T getats<T>(string key, T def = default(T)) where T : struct {
        if (this.values == null) {
            return def;
        }
        if (!this.values.ContainsKey(key)) {
            return def;
        }
        return (T)this.values[key];
    }

	public GSValues setat<T>(string key, T val) where T : class {
		if(this.values == null) {
			this.values = new Dictionary<string, System.Object>();
		}
		this.values[key] = val;
		return this;
	}
}
