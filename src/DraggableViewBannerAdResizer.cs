/*
 * Shrinks the sibling DraggableView's constraint by the current banner ad height while a banner
 * shows, and restores it otherwise. The unshrunk size and center are captured on every completed
 * layout before the adjustment is reapplied; ad visibility changes are ignored until the first
 * layout completes.
 */
using UnityEngine;

public class DraggableViewBannerAdResizer : BehaviourBase
{
	private DraggableView _draggableView;
	private Autolayout _autolayout;

	[HideInInspector]
	public Vector2 originalConstraintSize;
	[HideInInspector]
	public Vector2 originalConstraintCenter;

	private bool _hasBeenLaidOut;

	public void Awake()
	{
		_draggableView = GetComponent<DraggableView>();
		_autolayout = GetComponent<Autolayout>();
		
		_autolayout.LayoutComplete += LayoutComplete;
	}

	public void OnEnable()
	{
		AdsManager.Instance.IsBannerAdShowingChanged += SetConstraints;
	}

	public void OnDisable()
	{
		AdsManager.Instance.IsBannerAdShowingChanged -= SetConstraints;
	}

	private void LayoutComplete()
	{
		_hasBeenLaidOut = true;
		SetOriginalConstraints();
		SetConstraints();
	}

	private void SetOriginalConstraints()
	{
		originalConstraintSize = _draggableView.constraintSize;
		originalConstraintCenter = _draggableView.constraintCenter;
	}

	private void SetConstraints()
	{
		if (!_hasBeenLaidOut)
		{
			return;
		}

		if (AdsManager.Instance.IsBannerAdShowing)
		{
			_draggableView.constraintSize = new Vector2(
				originalConstraintSize.x, 
				originalConstraintSize.y - AdsManager.CurrentBannerAdHeight);
			// The center rises by half the ad height, so only the bottom edge moves: height 480
			// centered at 0 with a 50 ad becomes 430 centered at 25, keeping the top at 240.
			_draggableView.constraintCenter = new Vector2(
				originalConstraintCenter.x,
				originalConstraintCenter.y + AdsManager.CurrentBannerAdHeight / 2
			);
		}
		else
		{
			_draggableView.constraintSize = originalConstraintSize;
			_draggableView.constraintCenter = originalConstraintCenter;
		}
	}
}
