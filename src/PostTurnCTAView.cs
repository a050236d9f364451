/*
 * Slides a post-turn panel between hidden and visible positions that subclasses supply through
 * SetPositionValues. A visible panel is raised by the banner ad's height while a banner shows.
 * Show activates the object, requests the banner and animates in; Hide requests the banner's
 * removal and animates out, deactivating at the end. Will and Did events bracket each transition,
 * and a change in banner state re-runs the show so the panel keeps clear of the banner.
 */
using System;

using UnityEngine;

public class PostTurnCTAView : BehaviourBase
{
	public Button closeButton;
	public ViewFrame viewFrame;
	
	protected bool _isVisible;
	protected Vector3 _visiblePos;
	protected Vector3 _hiddenPos;

	public event Action WillShow;
	public event Action DidShow;
	public event Action WillHide;
	public event Action DidHide;

	public virtual void Start()
	{
		// When the banner state changes while the panel is visible, the panel re-tweens to its
		// adjusted position.
		AdsManager.Instance.IsBannerAdShowingChanged += BannerAdShowingChanged;
	}

	public virtual void Show()
	{
		this.CachedGameObject.SetActive(true);
		AdsManager.Instance.SetShowBannerAd(true);
		if (WillShow != null) WillShow();
		SetViewVisible(true, true);
	}
	
	public void Hide(bool animated)
	{
		// A view that is already hidden returns early, so WillHide and the banner request aren't
		// repeated; Show has no such guard.
		if (!_isVisible) return;
		
		if (WillHide != null) WillHide();
		AdsManager.Instance.SetShowBannerAd(false);
		SetViewVisible(false, animated);
	}

	public void BannerAdShowingChanged()
	{
		if (_isVisible)
		{
			SetViewVisible(true, true);
		}
	}

	protected void SetViewVisible(bool visible, bool animated)
	{
		// Running tweens are killed first, so a hide started during a show tween doesn't fight it.
		Go.killAllTweensWithTarget(CachedTransform);

		// Positions are refreshed on every call so subclasses can supply layout-dependent values.
		SetPositionValues();
		_isVisible = visible;
		Vector3 endPos;
		
		if (visible)
		{
			endPos = _visiblePos;

			if (AdsManager.Instance.IsBannerAdShowing)
			{
				// e.g. a visible y of -200 with a 50-unit banner ends at -150.
				endPos.y += AdsManager.CurrentBannerAdHeight;
			}
		}
		else
		{
			endPos = _hiddenPos;
		}

		// Keeps the current depth whichever target is chosen.
		endPos.z = CachedTransform.localPosition.z;

		if (!animated)
		{
			// Set snap values.
			SetInteractive(visible);
			CachedTransform.localPosition = endPos;
			
			if (visible)
			{
				if (DidShow != null) DidShow();
			}
			else
			{
				if (DidHide != null) DidHide();
			}
			return;
		}
		
		// Animate in or out.
		if (this.CachedGameObject.activeSelf)
		{
			// Only an active object is tweened; an inactive one is neither moved nor sent a Did
			// event. Interactivity switches when the tween starts, and deactivation waits for the
			// hide to finish.
			Go.to(CachedTransform, 0.4f, new GoTweenConfig()
			      .onBegin(
					(AbstractGoTween s) => 
					{
						SetInteractive(visible);
					})
			      .localPosition(endPos)
			      .setEaseType(GoEaseType.CubicInOut)
			      .onComplete(
					(AbstractGoTween t) =>
					{
						if (visible)
						{
							if (DidShow != null) DidShow();
						}
						else
						{
							this.CachedGameObject.SetActive(false);
							if (DidHide != null) DidHide();
						}
					}));
		}
	}

	protected virtual void SetPositionValues() { }

	/// <summary>
	/// Without a collider nothing changes.
	/// </summary>
	protected virtual void SetInteractive(bool interactive)
	{
		if (this.CachedBoxCollider != null)
		{
			this.CachedBoxCollider.enabled = interactive;
		}
	}
}
