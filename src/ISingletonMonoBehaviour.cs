/*
 * Marks a MonoBehaviour that can report whether it is the singleton object.
 */
using System;using UnityEngine;

interface ISingletonMonoBehaviour {
	bool isSingletonObject { get; }
}
