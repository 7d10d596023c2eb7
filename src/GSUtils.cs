/*
 * Static helpers shared across the game: right-to-left mirroring of x values, sizes from tk2d
 * sprites and cameras, angle wrapping, walks over transform trees and pause lookup, sound calls
 * gated by global flags, array resizing, ordered removal from lists, and device layout detection.
 * The static flags rightToLeft, enableSounds and enableMusic are shared by every caller. The
 * default device is cached after its first lookup.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class GSUtils {

	/// <summary>
	/// rightToLeft==true일 경우 좌우 반전. 아닌 경우 인자 리턴.
	/// </summary>
	public static bool rightToLeft = false;
	public static readonly HideFlags hideFlags = HideFlags.HideAndDontSave;
	public static float rtlNegative(float v) {
		return rightToLeft ? -v : v;
	}

	/// <summary>
	/// 아틀라스 원 수치 이미지 크기
	/// </summary>
	public static Vector2 pictureSize(this tk2dBaseSprite sprite) {
		// Uses the untrimmed bounds, so the result is the size before transparent margins were
		// trimmed. Only x and y are kept.
		return (Vector2)sprite.CurrentSprite.GetUntrimmedBounds().size;
	}

	/// <summary>
	/// Moves angle by whole multiples of the range until it lies between min and max. With min 0
	/// and max 360, 370 becomes 10 and -30 becomes 330. A zero range returns the angle unchanged.
	/// </summary>
	public static float normalizeAngle(float angle, float min, float max) {
		float rangeInDegrees = max - min;
		if (rangeInDegrees == 0f) {
			return angle;
		}

		// When min is above max the range is negative, so the loops run in the opposite direction.
		// With min 360 and max 0, 370 becomes 10.
		if (rangeInDegrees < 0) {
			while (angle > min) {
				angle += rangeInDegrees;
			}

			while (angle < max) {
				angle -= rangeInDegrees;
			}
		}
		else {
			while (angle < min) {
				angle += rangeInDegrees;
			}

			while (angle > max) {
				angle -= rangeInDegrees;
			}
		}

		return angle;
	}

	public static Vector2 cameraSize(tk2dCamera cam) {
		if(cam == null) {
			return Vector2.zero;
		}
		// Converts native pixels to world units and then divides by zoom. For example, 1024 px at
		// 100 pixels per meter with zoom 2 gives 5.12 units.
		return new Vector2(
			cam.nativeResolutionWidth  / cam.CameraSettings.orthographicPixelsPerMeter / cam.ZoomFactor, 
			cam.nativeResolutionHeight / cam.CameraSettings.orthographicPixelsPerMeter / cam.ZoomFactor);
	}

	public static Rect cameraRect(tk2dCamera cam) {
		if(cam == null) {
			return new Rect(0, 0, 0, 0);
		}
		var csize = cameraSize(cam);
		// The rectangle is centred on the camera's position.
		return new Rect(
			cam.transform.position.x - csize.x * 0.5f, 
			cam.transform.position.y - csize.y * 0.5f, 
			csize.x, 
			csize.y);
	}

	public static bool contains<T>(T[] items, T item) {
		for(int i = 0; i < items.Length; i++) {
			// Equals is called on each element, so the array must not hold null entries.
			if(items[i].Equals(item)) {
				return true;
			}
		}
		return false;
	}

	public delegate bool enumChildsDelegate(Transform child);
	/// <summary>
	/// Visits the tree depth-first, parent before children. If the delegate returns false for a
	/// node, that node's subtree is skipped, but its siblings are still visited.
	/// </summary>
	public static void enumChilds(this Transform parent, enumChildsDelegate _delegate) {
		if(!_delegate(parent)) {
			return;
		}

		foreach(Transform child in parent) {
			child.enumChilds(_delegate);
		}
	}

	public delegate bool ComparatorContains<T>(T item);
	public static bool contains<T>(List<T> list, ComparatorContains<T> _delegate) {
		foreach(var item in list) {
			if(_delegate(item)) {
				return true;
			}
		}
		return false;
	}

	public static Vector3 vec3x(Vector3 v, float x) { 
		v.x = x;
		return v;
	}
	public static Vector3 vec3y(Vector3 v, float y) { 
		v.y = y;
		return v;
	}
	public static Vector3 vec3z(Vector3 v, float z) { 
		v.z = z;
		return v;
	}

	public static void DestroyObject(UnityEngine.Object obj, bool withUndo = false) {
		if(obj == null) {
			return;
		}

		GameObject.Destroy(obj);
	}

	public static bool isTransformPaused(this Transform parent) {
		// Checks the transform itself and then each ancestor. One paused GSPauseObject anywhere up
		// the chain is enough to return true.
		for(; parent != null; parent = parent.parent) {
			var pauseObj = parent.GetComponent<GSPauseObject>();
			if(pauseObj != null && pauseObj.isPaused) {
				return true;
			}
		}
		return false;
	}

	public static Renderer renderer(Component c) {
		return c.GetComponent<Renderer>();
	}
	public static Renderer renderer(UnityEngine.GameObject gobj) {
		return gobj.GetComponent<Renderer>();
	}

	public static Material materialOf(GameObject gobj) {
		return renderer(gobj).material;
	}

	/// <summary>
	/// 활성화/비활성화
	/// </summary>
	public static bool enableSounds = true;
	/// <summary>
	/// 활성화/비활성화
	/// </summary>
	public static bool enableMusic = true;

	public static AudioObject PlaySound(string audioID) {
		if(!enableSounds) {
			return null;
		}

		if(!string.IsNullOrEmpty(audioID)) {
			return AudioController.Play(audioID);
		}
		return null;
	}

	public static AudioObject PlaySoundAfter(string audioID, AudioObject playingAudio) {
		if(!enableSounds) {
			return null;
		}

		if(playingAudio == null) {
			return null;
		}

		if(!string.IsNullOrEmpty(audioID)) {
			return AudioController.PlayAfter(audioID, playingAudio, 0.0f, 1.0f, 0.0f);
		}
		return null;
	}

	/// <summary>
	/// Unlike PlaySound, this call does not check enableSounds, so stopping still works while
	/// sounds are off.
	/// </summary>
	public static void StopSound(string audioID, float fadeOutLength = -1f) {
		if(!string.IsNullOrEmpty(audioID)) {
			AudioController.Stop(audioID, fadeOutLength);
		}
	}

	/// <summary>
	/// Copies the first min(old length, nLen) elements and leaves any extra slots at default. A
	/// null array becomes an array of nLen defaults. For example, a length of 5 resized to 3 keeps
	/// elements 0 to 2.
	/// </summary>
	public static void arrayResize<T>(ref T[] arr, int nLen) {
		var nArr = new T[nLen];
		if(arr != null) {
			var nSize = arr.Length < nLen ? arr.Length : nLen;
			for(int i = 0; i < nSize; i++) {
				nArr[i] = arr[i];
			}
		}
		arr = nArr;
	}

	public interface IRemovableItem {
		/// <summary>
		/// Scratch storage that removeItems overwrites. Its value after a call is the item's former
		/// position.
		/// </summary>
		int _tmpRemoveIndex { get; set; }
	}

	public delegate void DelegateRemoveItem<T>(T item);

	/// <summary>
	/// 아이템 리스트에서 items 리스트에 포함된 아이템들을 모두 제거
	/// </summary>
	/// <param name="items">원본 리스트</param>
	/// <param name="toRemove">제거할 아이템들</param>
	public static void removeItems<T>(ref List<T> items, System.Collections.Generic.IEnumerable<T> toRemove, DelegateRemoveItem<T> delegateRemoveItem = null) 
	where T : IRemovableItem {
		// Items to remove first get stamp 0, and then every list item gets its 1-based position.
		// Items missing from the list keep 0, so they sort first and the scan skips them.
		var sortedToRemove = new List<T>();
		sortedToRemove.AddRange(toRemove);
		foreach(var item in sortedToRemove) {
			item._tmpRemoveIndex = 0;
		}
		int n = 0;
		foreach(var item in items) {
			item._tmpRemoveIndex = ++n;
		}
		sortedToRemove.Sort((T a, T b) => {
			return a._tmpRemoveIndex.CompareTo(b._tmpRemoveIndex);
		});
		int iSorted = 0;
		// Runs one merge-style pass. For example, list A,B,C,D stamped 1 to 4 with toRemove D,B
		// sorts to B(2),D(4), so B is removed, C(3) is passed over, and D is removed. Decrementing
		// i keeps the next element from being skipped after RemoveAt.
		for(int i = 0; i < items.Count; i++) {
			T item = items[i];
			while(iSorted < sortedToRemove.Count && item._tmpRemoveIndex > sortedToRemove[iSorted]._tmpRemoveIndex) {
				++iSorted;
			}
			if(iSorted < sortedToRemove.Count) {
				if(item._tmpRemoveIndex == sortedToRemove[iSorted]._tmpRemoveIndex) {
					items.RemoveAt(i);
					--i;
					++iSorted;

					// The callback runs after the item has already left the list.
					if(delegateRemoveItem != null) {
						delegateRemoveItem(item);
					}
				}
			}
		}
	}

	static bool _initializedDefaultDevice = false;
	static GSLayoutV2.DeviceValueType _defaultDevice;
	static GSLayoutV2.DeviceValueType _getDefaultDevice() {
		switch(GSPopupManager.shared.layoutOrientation) {
		case GSPopupManager.Orientation.PhonePortrait:
			return GSLayoutV2.DeviceValueType.PhonePortrait;
		case GSPopupManager.Orientation.PadPortrait:
			// isPro105 is checked before isPro, so a device reporting both maps to the 10.5 type.
			return GSPopupManager.shared.isPro105 ? GSLayoutV2.DeviceValueType.PadPro105Portrait : GSPopupManager.shared.isPro ? GSLayoutV2.DeviceValueType.PadPro129Portrait : GSLayoutV2.DeviceValueType.PadPortrait;
		case GSPopupManager.Orientation.PadLanscape:
			return GSPopupManager.shared.isPro105 ? GSLayoutV2.DeviceValueType.PadPro105Landscape : GSPopupManager.shared.isPro ? GSLayoutV2.DeviceValueType.PadPro129Landscape : GSLayoutV2.DeviceValueType.PadLandscape;
		}
		
		return GSLayoutV2.DeviceValueType.unknown;
	}

	/// <summary>
	/// With no shared popup manager, a temporary one is created once to read the orientation, the
	/// result is cached, and the manager is destroyed. Later calls return that cache. With a
	/// manager present, the value is recomputed on every call.
	/// </summary>
	public static GSLayoutV2.DeviceValueType deviceValueType() {
		if(GSPopupManager.shared == null) {
			if(!_initializedDefaultDevice) {
				_initializedDefaultDevice = true;

				GSPopupManager.createPopupManager();
				GSPopupManager.shared._layoutOrientationChanged();

				_defaultDevice = _getDefaultDevice();

				GSPopupManager.destroyPopupManager();
			}
			return _defaultDevice;
		}
		return _getDefaultDevice();
	}
}
