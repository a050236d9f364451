/*
 * Lets a tk2d UI element zoom its ContentTransform by pinching, by double-clicking or from code,
 * keeping the uniform scale within MinScale to MaxScale. Each frame, Update either pinch-zooms
 * from the first two touches or, when no pinch is active, eases an out-of-range scale back inside
 * the bounds. Both paths are skipped while a GoKit tween started by AnimateZoom is running. Clicks
 * arrive through the tk2dUIItem event hooked in Awake.
 */
using System;
using UnityEngine;


[RequireComponent(typeof(tk2dUIItem))]
[RequireComponent(typeof(BoxCollider2D))]
public class Zoomable : BehaviourBase
{
    ////////////////////////////////////////////////////////
    // Fields & Properties
    public Transform ContentTransform;
    
    public float _minScale = 1.4f;
    /// <summary>
    /// The setter caps the new minimum at the current maximum, so the order matters when raising
    /// both. With both at 1.4, setting MinScale to 2 leaves it at 1.4, whereas setting MaxScale to
    /// 3 first lets MinScale become 2.
    /// </summary>
    public float MinScale
    {
        get
        {
            return _minScale;
        }
        set
        {
            _minScale = Mathf.Min(value, MaxScale);
        }
    }

    public float _maxScale = 1.4f;
    public float MaxScale
    {
        get
        {
            return _maxScale;
        }
        set
        {
            _maxScale = Mathf.Max(value, MinScale);
        }
    }
    
    // How quickly you need to go from _maxScale/_minScale to _minScale/_maxScale
    public float SpringSpeed = 3.0f;

    // When you pinch past _maxScale, you travel some fraction of the distance back to _maxScale
    public float Springiness = .5f;

    private bool _isTweenZooming;
    private bool _isTouchZooming;
    
    private float _touchZoomStartDistance;
    private float _touchZoomStartScale;
    
    private float _previousClickTime;
    private bool _firstTime = true;

    ////////////////////////////////////////////////////////
    // Init
    public void Awake()
    {
        _isTweenZooming = false;
        _isTouchZooming = false;

        tk2dUIItem tk2dUIItem = GetComponent<tk2dUIItem>();
        if (tk2dUIItem != null)
        {
            tk2dUIItem.OnClick += OnClick;
        }
    }
    
    
    ////////////////////////////////////////////////////////

    public float Scale 
    { 
        get
        {
            return ContentTransform.localScale.x;
        }
        set
        {
            // Every write is clamped into the bounds and applied to x and y only, with z fixed at
            // 1; the getter reads back x alone.
            float scale = Mathf.Clamp(value, MinScale, MaxScale);
            ContentTransform.localScale =  new Vector3(scale,scale,1f);
        }
    }
    
    ////////////////////////////////////////////////////////
    
    public void Update()
    {
        if (_firstTime)
        {
            _firstTime = false;
        }

        if (!_isTweenZooming)
        {
            if (!_isTouchZooming)
            {
                SpringBack();
            }
            HandleTouchZoom();
        }
    }
    
    private void SpringBack()
    {
        float distance = 0f;
        float target = Scale;

        if (Scale < MinScale)
        {
            distance = MinScale - Scale;
            target = MinScale;
        }
        else if (Scale > MaxScale)
        {
            distance = MaxScale - Scale;
            target = MaxScale;
        }
        else
            return;

        // If we are close enough, just jump there.
        if (Mathf.Abs(distance) * Time.deltaTime < .1f) 
        {
            Scale = target;
        }
        else
        {
            // Not at bounds yet
            Scale = Scale + SpringSpeed * distance * Time.deltaTime;
        }
    }
    
    private void HandleTouchZoom()
    {
        if (Input.touchCount >= 2)
        {
            Vector2 touchZero = Input.touches[0].position;
            Vector2 touchOne = Input.touches[1].position;
            
            float touchZoomCurrentDistance = Vector2.Distance(touchZero, touchOne);
            
            if (!_isTouchZooming)
            {
                _isTouchZooming = true;
                _touchZoomStartDistance = touchZoomCurrentDistance;
                _touchZoomStartScale = Scale;
                NotificationCenter.Instance.PostNotification(NotificationType.ZoomableObjectStartedZoom, CachedGameObject);
            } 
            else
            {
                const float bounceScale = 0.7f;
                // The scale follows the ratio of finger distances raised to 0.7, measured against
                // the values saved when the pinch began. Starting at 1.0 and doubling the finger
                // spread therefore gives 2^0.7 ≈ 1.62 rather than 2.
                float newScale = _touchZoomStartScale * Mathf.Pow(touchZoomCurrentDistance/_touchZoomStartDistance, bounceScale);
                if (newScale > MaxScale)
                {
                    float distancePastMax = newScale - MaxScale;
                    newScale = MaxScale + Springiness * distancePastMax;
                }
                else if (newScale < MinScale)
                {
                    float distancePastMin = -(newScale - MinScale);
                    newScale = MinScale - Springiness * distancePastMin;
                }
 
                // Clamp is essentialy here
                Scale = newScale;
            }
        } 
        else if (_isTouchZooming)
        {
            NotificationCenter.Instance.PostNotification(NotificationType.ZoomableObjectStoppedZoom, CachedGameObject);
            _isTouchZooming = false;
        }
    }
    
    public void ZoomTo(float zoomValue, bool animated)
    {
        // Lowering MinScale first keeps AnimateZoom's clamp from raising a target that lies below
        // the current floor.
        if (MinScale > zoomValue) 
        {
            MinScale = zoomValue; 
        }

        // After the zoom, MinScale becomes zoomValue, so later pinches and spring-back treat it
        // as the floor.
        AnimateZoom(zoomValue, animated, () => MinScale = zoomValue);
    }
    
    private void AnimateZoom(float value, bool animated, System.Action onComplete)
    {
        float desiredScale = Mathf.Clamp(value, MinScale, MaxScale);
        if (animated)
        {
            _isTweenZooming = true;
            GoTweenConfig goConfig = new GoTweenConfig();
            // The tween drives the Scale property by its name, so the setter's clamping applies on
            // each tween step, and renaming Scale would break this line.
            goConfig.floatProp("Scale", desiredScale);
            goConfig.setEaseType(GoEaseType.ExpoInOut);
            goConfig.onComplete(tween => 
                                {
                                    // onComplete runs before the flag clears, so the callback's
                                    // change to MinScale is in place before Update resumes
                                    // spring-back and pinch handling.
                                    onComplete();
                                    _isTweenZooming = false;
                                });

            Go.to(this, 0.4f, goConfig);
        }
        else
        {
            Scale = desiredScale;
            onComplete();
        }
    }
    
    public void OnClick()
    {
        if (Time.time - _previousClickTime < 0.7f)
        {
            OnDoubleClick();
            // Resetting to 0 means a third quick click starts a new pair instead of firing a
            // second double click.
            _previousClickTime = 0;
        }
        else
        {
            _previousClickTime = Time.time;
        }
    }
    
    private void OnDoubleClick()
    {
        float desiredScale = MaxScale;
        // Acts as a toggle: a scale exactly at the maximum goes to the minimum, and any other
        // scale zooms to the maximum.
        if (Scale == MaxScale)
        {
            desiredScale = MinScale;
        }

        AnimateZoom(desiredScale, true, () => {});
    }
}
