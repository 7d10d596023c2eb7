/*
 * Empty component that forces a mesh, a renderer and a threaded sprite onto its object, also in
 * edit mode.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(TALNOZOCore.UPJThreadedSprite))]
public class IconMasked : MonoBehaviour {
}
