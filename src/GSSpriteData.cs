/*
 * Pairs a tk2d sprite collection with a sprite index so that a sprite can be stored as serialized
 * data and compared, and reads that sprite's definition, material, UVs and vertex positions from
 * the collection. Every accessor reads spriteDefinitions[id], so collection must be non-null (see
 * isValid) and id must be in range before any of them is called.
 */
using System;
using UnityEngine;

/// <summary>
/// 에디터에서 입력하기 편하게 만든 강제 캐스팅 가능한(serializable) 스프라이트 데이터 구조
/// </summary>
[System.Serializable]
public class GSSpriteData {
	[SerializeField]
	public tk2dSpriteCollectionData collection; //아틀라스
	[SerializeField]
	public int id; //인덱스

	public GSSpriteData(tk2dSpriteCollectionData collection, int id) { 
		this.collection = collection;
		this.id = id;
	}

	public bool isEquals(GSSpriteData to) {
		// Collections are compared with the == operator and then ids are compared, so the argument
		// must not be null.
		if(this.collection != to.collection) {
			return false;
		}
		if(this.id != to.id) {
			return false;
		}
		return true;
	}

	public bool isValid {
		get {
			return this.collection != null;
		}
	}

	public Material material {
		get {
			return this.collection.spriteDefinitions[id].material;
		}
	}

	public tk2dSpriteDefinition definition {
		get {
			return this.collection.spriteDefinitions[id];
		}
	}
	
	/// <summary>
	/// Always returns a copy, so the definition's own array is never reordered. With four UVs, an
	/// unflipped sprite gets entries 0 and 3 swapped and a flipped sprite gets entries 1 and 2
	/// swapped. Any other length logs an error and returns the copy unchanged.
	/// </summary>
	public Vector2[] get_uvs(bool clone) {
		var s = this.collection.spriteDefinitions[id];
		if (s.flipped == tk2dSpriteDefinition.FlipMode.None) {
			Vector2[] r = (s.uvs.Clone() as Vector2[]);
			if (r.Length == 4) {
				var v = r[0];
				r[0] = r[3];
				r[3] = v;
			}
			else {
				Debug.LogError("CORE ERROR");
			}
			return r;
		}
		else {
			Vector2[] r = (s.uvs.Clone() as Vector2[]);
			if (r.Length == 4) {
				var v = r[1];
				r[1] = r[2];
				r[2] = v;
			}
			else {
				Debug.LogError("CORE ERROR");
			}
			return r;
		}
	}

	public UnityEngine.Vector3[] get_positions(bool any_clone = false) {
		var s = this.collection.spriteDefinitions[id];
		// A flipped sprite always gets a reordered copy with entries 1 and 2 swapped, whatever
		// any_clone says.
		if (s.flipped != tk2dSpriteDefinition.FlipMode.None) {
			var r = (s.positions.Clone() as UnityEngine.Vector3[]);
			if (r.Length == 4) {
				var v = r[1];
				r[1] = r[2];
				r[2] = v;
			}
			return r;
		}
		if(any_clone) {
			return s.positions.Clone() as UnityEngine.Vector3[];
		}
		else {
			// The definition's own array is returned here, so any writes by the caller change the
			// sprite definition.
			return s.positions;
		}
	}
}
