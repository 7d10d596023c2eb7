/*
 * Component that only holds references to a button and a layout.
 */
using UnityEngine;

public class ReloadPicture : MonoBehaviour
{
    [SerializeField]
    public GSButton button;
    [SerializeField]
    public GSLayoutV2 layout;
}
