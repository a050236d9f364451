/*
 * Plays a one-shot highlight on part of a bone. The highlight sprite grows and fades out while a
 * glow fades in, pulses and fades out. When the last fade ends, the object is deactivated and the
 * caller's completion runs.
 */
using UnityEngine;
using System;

public class BoneHighlight : BehaviourBase
{
    public tk2dSprite highlight;
    public tk2dSlicedSprite glow;

    public float glowFadeInTime = 0.5f;
    public float glowHoldTime = 1f;
    public float glowFadeOutTime = 1f;
    public float highlightAnimationTime = 0.5f;

    private float _scale;

    /// <summary>
    /// Sets the sprite's own x and y scale, separate from the transform scale that Animate tweens.
    /// </summary>
    public float Scale
    {
        get
        {
            return _scale;
        }
        set
        {
            _scale = value;
            highlight.scale = new Vector3(_scale, _scale, 1);
        }
    }

    public void Animate(Action completion)
    {
        gameObject.SetActive(true);
        highlight.alpha = 1f;

        // The transform grows toward three times the sprite scale while the alpha tween fades it
        // out. Afterward the transform scale returns to one, ready for the next call.
        Go.to(highlight.transform, highlightAnimationTime, new GoTweenConfig()
            .scale(highlight.scale * 3).setEaseType(GoEaseType.CubeInOut)
            .onComplete(t => { highlight.transform.localScale = Vector3.one; }));

        Go.to(highlight, highlightAnimationTime, new GoTweenConfig()
            .floatProp("alpha", 0).setEaseType(GoEaseType.CubeInOut));

        glow.alpha = 0;
        Go.to(glow, glowFadeInTime, new GoTweenConfig().floatProp("alpha", 1).setEaseType(GoEaseType.Linear));

        // Call the holding pattern.
        DelayedLambda(glowFadeInTime, () =>
                                      {
                                          // Three PingPong iterations of a third of the hold time
                                          // each fill the hold period. With the defaults of 0.5, 1
                                          // and 1, the hold starts at 0.5 seconds, the fade-out
                                          // starts at 1.5 seconds and the sequence ends at about
                                          // 2.5 seconds.
                                          Go.to(glow, glowHoldTime / 3, new GoTweenConfig()
                                                .floatProp("alpha", 0.7f)
                                                .setIterations(3, GoLoopType.PingPong));
                                      });

        DelayedLambda(glowFadeInTime + glowHoldTime, () =>
                                                     {
                                                         Go.to(glow, glowFadeOutTime, new GoTweenConfig()
                                                               .floatProp("alpha", 0).setEaseType(GoEaseType.QuadOut)
                                                               .onComplete(t =>
                                                                           {
                                                                               gameObject.SetActive(false);
                                                                               // completion is invoked directly, so callers must
                                                                               // pass a non-null action.
                                                                               completion();
                                                                           }));
                                                     });
    }
}
