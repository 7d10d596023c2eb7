/*
 * Advances the sprite animation by tk2dUITime.deltaTime in LateUpdate.
 */
using UnityEngine;
using tk2dRuntime;
using tk2dRuntime.Animation;

[AddComponentMenu("2D Toolkit/UI/Core/tk2dUISpriteAnimator")]
public class tk2dUISpriteAnimator : tk2dSpriteAnimator
{
    public override void LateUpdate()
    {
        UpdateAnimation(tk2dUITime.deltaTime);
    }
}
