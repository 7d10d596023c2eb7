/*
 * Says whether an audio sub-item points to a clip or another item.
 */
using System.Collections;using UnityEngine;

public enum AudioSubItemType {
	Clip,
	Item
}
