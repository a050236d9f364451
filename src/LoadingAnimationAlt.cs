/*
 * Plays a chained intro animation of sprites and the camera using Go tweens. Awake records each
 * piece's editor-placed local position as its destination. Start then moves the pieces away and
 * hides them. Each tween's onComplete starts the next step: center bone, right bone, left bone
 * with a camera zoom-out, domino, then logo. Screen shakes and a smoke burst mark the impacts, and
 * AnimationFinished is raised when the logo tween completes. Awake must run before Start, since
 * Start overwrites the positions Awake reads.
 */
using System;
using UnityEngine;

public class LoadingAnimationAlt : BehaviourBase
{
    #region Public properties

    /// <summary>
    /// Each bone step waits this delay and then tweens for this duration. With the defaults, 0.3 +
    /// 0.5 = 0.8 s, so the three bone steps end at about 0.8, 1.6 and 2.4 s.
    /// </summary>
    public float bonesAnimationDuration = 0.5f;
    public float bonesAnimationDelay = 0.3f;

    /// <summary>
    /// Used for the domino and logo steps. The domino uses this duration but a fixed 1.7 s delay,
    /// while the logo uses both values.
    /// </summary>
    public float logosAnimationDuration = 0.5f;
    public float logosAnimationDelay = 0.3f;

    #endregion

    /// <summary>
    /// Raised when the logo tween completes, which is the last step of the chain. It is
    /// null-checked, so having no subscriber is allowed.
    /// </summary>
    public event Action AnimationFinished;
    public Transform centerBone;
    public Transform rightBone;
    public Transform leftBone;
    public Transform domino;
    public Transform logo;
    private Transform _cameraTransform;
    public Camera cam;
    public tk2dSprite logoSprite;
    public tk2dSprite melvenexSprite;
    public ParticleSystem smoke;
    private tk2dSprite _centerBoneSprite;
    private tk2dSprite _dominoSprite;
    /// <summary>
    /// Target positions captured in Awake from the scene layout; the intro tweens move each piece
    /// back to these.
    /// </summary>
    private Vector3 _rightBoneDestination;
    private Vector3 _leftBoneDestination;
    private Vector3 _dominoDestination;
    private Vector3 _logoDestination;

    #region MonoBehaviour

    public void Awake()
    {
        _centerBoneSprite = centerBone.GetComponent<tk2dSprite>();
        _cameraTransform = cam.transform;
        _dominoSprite = domino.GetComponent<tk2dSprite>();

        _rightBoneDestination = rightBone.localPosition;
        _leftBoneDestination = leftBone.localPosition;
        _dominoDestination = domino.localPosition;
        _logoDestination = logo.localPosition;
    }

    public void Start()
    {
        // Start state of the camera: zoomed in (orthographic size 150, against 240 at the end),
        // raised 25 units and rolled 90 degrees. ZoomCameraOut tweens all three back.
        cam.orthographicSize = 150;
        _cameraTransform.localPosition = new Vector3(0, 25, 0);
        _cameraTransform.localEulerAngles = new Vector3(0, 0, 90);

        _centerBoneSprite.alpha = 0;
        // The center bone begins 8 times larger, upside down and invisible. It then shrinks to
        // scale 1 and turns to 0 degrees while fading in.
        centerBone.localScale = new Vector3(8, 8, 1);
        centerBone.localEulerAngles = new Vector3(0, 0, 180);

        // The side bones start 400 units off to each side, keeping their y, and slide back to
        // their recorded positions.
        rightBone.localPosition = new Vector3(400, rightBone.localPosition.y, 0);
        leftBone.localPosition = new Vector3(-400, leftBone.localPosition.y, 0);
        // The two-argument Vector3 constructor sets z to 0, so the domino and logo lose any z
        // offset while displaced. The domino starts 10 units above its destination and the logo 10
        // units below.
        domino.localPosition = new Vector3(domino.localPosition.x, domino.localPosition.y + 10);
        _dominoSprite.alpha = 0;
        logo.localPosition = new Vector3(logo.localPosition.x, logo.localPosition.y - 10);
        logoSprite.alpha = 0;
        melvenexSprite.alpha = 0;

        AnimateCenterBone();
    }

    #endregion

    #region Private methods

    private void AnimateCenterBone()
    {
        // Two parallel tweens run with the same delay and duration. The transform tween (scale and
        // rotation) drives the chain through onComplete, and the sprite tween handles alpha.
        Go.to(centerBone, bonesAnimationDuration,
            new GoTweenConfig()
                .scale(1)
                .localEulerAngles(Vector3.zero)
                .setDelay(bonesAnimationDelay)
                .setEaseType(GoEaseType.Linear)
                .onComplete(s =>
                {
                    AnimateRightBone();
                    ScreenShake();
                    Smoke(centerBone.position);
                }));

        Go.to(_centerBoneSprite, bonesAnimationDuration,
            new GoTweenConfig()
                .floatProp("alpha", 1)
                .setEaseType(GoEaseType.Linear)
                .setDelay(bonesAnimationDelay));
    }

    private void Smoke(Vector3 pos)
    {
        // pos is evaluated by the caller, so the smoke appears where the center bone was when its
        // tween completed. The burst emits 500 particles.
        DelayedLambda(0.05f, () =>
        {
            smoke.transform.position = pos;
            smoke.Emit(500);
        });
    }

    private void AnimateRightBone()
    {
        Go.to(rightBone, bonesAnimationDuration,
            new GoTweenConfig()
                .localPosition(_rightBoneDestination)
                .setDelay(bonesAnimationDelay)
                .setEaseType(GoEaseType.Linear)
                .onComplete(s =>
                {
                    AnimateLeftBone();
                    ScreenShake();
                }));
    }

    private void AnimateLeftBone()
    {
        Go.to(leftBone, bonesAnimationDuration,
            new GoTweenConfig()
                .localPosition(_leftBoneDestination)
                .setDelay(bonesAnimationDelay)
                .setEaseType(GoEaseType.Linear)
                .onComplete(s =>
                {
                    AnimateDomino();
                    // ZoomCameraOut waits 0.4 s, so this 0.2 s shake on the same camera transform
                    // ends before the zoom tween starts moving it.
                    ScreenShake();
                    ZoomCameraOut();
                }));
    }

    private void ZoomCameraOut()
    {
        // Spring easing over 1.9 s after a 0.4 s delay widens the view from 150 to 240 and returns
        // the camera to the origin with no roll. With default timings it runs from about 2.8 to
        // 4.7 s.
        Go.to(cam, 1.9f,
            new GoTweenConfig()
                .setDelay(0.4f)
                .setEaseType(GoEaseType.Spring)
                .floatProp("orthographicSize", 240));

        Go.to(_cameraTransform, 1.9f,
            new GoTweenConfig()
                .setDelay(0.4f)
                .setEaseType(GoEaseType.Spring)
                .localPosition(Vector3.zero)
                .localEulerAngles(Vector3.zero));
    }

    private void AnimateDomino()
    {
        // The domino ignores logosAnimationDelay and waits a fixed 1.7 s, which puts its landing
        // near the end of the camera zoom. With defaults it finishes at about 2.4 + 1.7 + 0.5 =
        // 4.6 s.
        Go.to(domino, logosAnimationDuration,
            new GoTweenConfig()
                .localPosition(_dominoDestination)
                .setDelay(1.7f)
                .setEaseType(GoEaseType.Spring)
                .onComplete(s => AnimateLogo()));

        Go.to(_dominoSprite, logosAnimationDuration,
            new GoTweenConfig()
                .floatProp("alpha", 1)
                .setDelay(1.7f));
    }

    private void AnimateLogo()
    {
        // Three tweens share duration, delay and BackInOut easing, so the logo moves while both
        // logo sprites fade in together. Only the position tween signals the end of the animation.
        Go.to(logo, logosAnimationDuration,
            new GoTweenConfig()
                .localPosition(_logoDestination)
                .setDelay(logosAnimationDelay)
                .setEaseType(GoEaseType.BackInOut)
                .onComplete(s =>
                {
                    if (AnimationFinished != null) AnimationFinished();
                }));

        Go.to(logoSprite, logosAnimationDuration,
            new GoTweenConfig()
                .floatProp("alpha", 1)
                .setDelay(logosAnimationDelay)
                .setEaseType(GoEaseType.BackInOut));

        Go.to(melvenexSprite, logosAnimationDuration,
            new GoTweenConfig()
                .floatProp("alpha", 1)
                .setDelay(logosAnimationDelay)
                .setEaseType(GoEaseType.BackInOut));
    }

    private void ScreenShake()
    {
        // Shakes both position and rotation by up to 6 units on x and y for 0.2 s; it is called
        // once per bone impact.
        Go.to(_cameraTransform, 0.2f,
            new GoTweenConfig()
                .shake(new Vector3(6, 6, 0), GoShakeType.Position | GoShakeType.Eulers));
    }

    #endregion
}
