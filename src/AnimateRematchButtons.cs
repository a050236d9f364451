/*
 * Hides the rematch buttons. It tweens this component's Alpha and Scale properties to fade the
 * buttons out and shrink them to 0.7, while the background sprite's height is tweened shorter over
 * twice the time. The Alpha and Scale setters fetch the AlphaGroup lazily through Init on first
 * use. Each hide destroys any earlier tween of the same kind before starting a new one. When the
 * fade ends, the object is deactivated and reset to full alpha and scale, so it appears normally
 * when reactivated.
 */
using UnityEngine;

public class AnimateRematchButtons : BehaviourBase
{
    public tk2dSlicedSprite background;

    public float transitionTime = 0.15f;

    private bool _init;

    private AlphaGroup _rematchAlpha;

    private GoTween _hideRematchButtonsTween;
    private GoTween _shortenBackgroundTween;
    
    private float _alpha;
    public float Alpha
    {
        get { return _alpha; }
        set
        {
            // A setter can run before Init has been called, for example from ResetToDefaults or
            // from a tween, so it initialises on demand.
            if (!_init)
            {
                Init();
            }
            _alpha = value;
            _rematchAlpha.Alpha = _alpha;
        }
    }

    private float _scale;
    public float Scale
    {
        get { return _scale; }
        set
        {
            if (!_init)
            {
                Init();
            }

            _scale = value;
            CachedTransform.localScale = new Vector3(_scale,_scale,1f);
        }
    }

    public void Init()
    {
        if (_init)
        {
            return;
        }
        _init = true;        
        
        _rematchAlpha = CachedGameObject.GetComponent<AlphaGroup>();
    }

    public void Hide()
    {       
        HideRematchButtons();
        ShortenRematchButtonsBackground();        
    }

    private void HideRematchButtons()
    {
        if (_hideRematchButtonsTween != null)
        {
            _hideRematchButtonsTween.destroy();
        }

        // Resetting to 1 first makes the fade start from full alpha and scale, even if an earlier
        // hide was interrupted partway.
        ResetToDefaults();

        _hideRematchButtonsTween = Go.to(this, transitionTime, new GoTweenConfig()
            .floatProp("Alpha", 0f)
            .floatProp("Scale", 0.7f)
            .setEaseType(GoEaseType.CubicIn)
            .onComplete(t => 
            {
                CachedGameObject.SetActive(false);
                ResetToDefaults();
                _hideRematchButtonsTween = null;                
            }));
    }

    private void ShortenRematchButtonsBackground()
    {
        if (_shortenBackgroundTween != null)
        {
            _shortenBackgroundTween.destroy();
        }

        // The new height is measured from the current height, so each call removes another 116
        // units, for example 300 to 184 and then to 68.
        var currentBackgroundHeight = background.dimensions.y;
        var shorteningheightAmount = 116;       

        _shortenBackgroundTween = Go.to(background, transitionTime*2f, new GoTweenConfig()
            .vector2Prop("dimensions", new Vector2(background.dimensions.x, currentBackgroundHeight - shorteningheightAmount))           
            .setEaseType(GoEaseType.CubicIn)
            .onComplete(t => 
            {                
                _shortenBackgroundTween = null;                
            }));
    }

    private void ResetToDefaults()
    {
        Alpha = 1f;
        Scale = 1f;
    }
}
