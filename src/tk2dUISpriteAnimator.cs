/*
 * Sprite animator stepped in LateUpdate by tk2dUITime's delta, which still advances when timeScale
 * is near zero.
 */
using UnityEngine;

[AddComponentMenu("2D Toolkit/UI/Core/tk2dUISpriteAnimator")]
public class tk2dUISpriteAnimator : tk2dSpriteAnimator
{
    public override void LateUpdate()
    {
        base.UpdateAnimation(tk2dUITime.deltaTime);
    }
}
