/*
 * A component that keeps an inspector-assigned list of popup RectTransforms.
 */
using UnityEngine;
using System.Collections.Generic;

public class IphoneResolutionSetter : MonoBehaviour
{

    [SerializeField]
    List<RectTransform> _popupBodies;

    void Start()
    {
    }
}
