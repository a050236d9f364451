/*
 * Fades its GameObject in and out through the AlphaGroup on the same object, which
 * RequireComponent guarantees. Show activates it and tweens Alpha from 0 to 1; Hide tweens from 1
 * to 0 and deactivates only when the tween completes. Each returns early if the object is already
 * in the target active state.
 */
using UnityEngine;

[RequireComponent(typeof(AlphaGroup))]
public class AlphaFadeAnimation : BehaviourBase
{
  private AlphaGroup _fadeAlpha;
  
  public float showFadeTime = 0.4f;
  public float hideFadeTime = 0.5f;

  public void Awake()
  {
    _fadeAlpha = CachedGameObject.GetComponent<AlphaGroup>();
  }

  public void Show()
  {
    if (CachedGameObject.activeSelf)
    {
      return;
    }

    CachedGameObject.SetActive(true);
    _fadeAlpha.Alpha = 0f;
    Go.to(_fadeAlpha, showFadeTime, new GoTweenConfig().floatProp("Alpha", 1f).setEaseType(GoEaseType.QuadOut));
  }

  public void Hide()
  {
    if (!CachedGameObject.activeSelf)
    {
      return;
    }

    _fadeAlpha.Alpha = 1f;
    Go.to(_fadeAlpha, hideFadeTime, new GoTweenConfig().floatProp("Alpha", 0f).setEaseType(GoEaseType.QuadOut).onComplete((c) => 
      {
        CachedGameObject.SetActive(false);
      }
    ));
  }
}
