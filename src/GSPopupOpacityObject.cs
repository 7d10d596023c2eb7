/*
 * Inspector-set component holding an opacity mode, a target material and a material-caching flag,
 * plus an unserialized started material.
 */
using UnityEngine;
using UnityEngine.UI;

public class GSPopupOpacityObject : MonoBehaviour {
	public enum Mode
	{
		None = 0,
		ChangeToOtherMaterial,
		UpdateObjectMaterial,
		GUIText,
	}
	
	[SerializeField]
	public Mode mode;
	[SerializeField]
	public Material material;
	[System.NonSerializedAttribute]
	public Material _startedMaterial;
	[SerializeField]
	public bool cacheMaterial = true;
}
