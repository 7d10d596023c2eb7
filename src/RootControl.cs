/*
 * Holds serialized references to the game screen's control buttons, the hint counter and its
 * background, and a rotation-off transform, so other components reach them through one object. It
 * contains no logic.
 */
using CalroRex.Base;
using GameScreen;
using UnityEngine;

public class RootControl : MonoBehaviour
{
    [SerializeField]
    public TextButton exitButton;
    [SerializeField]
    public TextButton lockButton;
    [SerializeField]
    public GSButton lockButtonSpriteContainer;
    [SerializeField]
    public TextButton clearButton;
    [SerializeField]
    public TextButton hintButton;
    [SerializeField]
    public TextButton backgroundButton;
    [SerializeField]
    public TextButton previewButton;
    [SerializeField]
    public GSUIText hintCounter;
    [SerializeField]
    public tk2dSlicedSprite hintBackground;
    [SerializeField]
    public Transform rotationOff;
}
