/*
 * Audio channel kinds, numbered 0 to 2 in declared order.
 */
using System.Collections;using UnityEngine;

public enum AudioChannelType {
	Default,
	Music,
	Ambience
}
