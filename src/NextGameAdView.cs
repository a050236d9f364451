/*
 * Hosts a native ad thumbnail in a post-turn panel that uses the next-game ad hidden and visible
 * positions. Taps on the attached Button are ignored while the view is moving and are otherwise
 * forwarded to the thumbnail's press handler.
 */
using UnityEngine;

public class NextGameAdView : PostTurnCTAView
{
	private NativeAdThumbnailView _nativeAdView;
	private Button _button;
	
	public void Awake()
	{
		_button = this.GetComponent<Button>();
		_nativeAdView = this.GetComponent<NativeAdThumbnailView>();
	}

	public override void Start()
	{
		base.Start();

		if (_button != null)
		{
			_button.IgnoreTapWhenMoving = true;
			_button.OnTap += CellTapped;
		}
	}

	public void OnDestroy()
	{
		_button.OnTap -= CellTapped;
	}

	public void CellTapped(Button button) 
	{
		_nativeAdView.HandleOnPressed();
	}
	
	protected override void SetPositionValues()
	{
		_hiddenPos = GameLayout.NextGameAdHiddenPos;
		_visiblePos = GameLayout.NextGameAdVisiblePos;
	}
}
