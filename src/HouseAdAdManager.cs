using UnityEngine;

/// <summary>
/// The game's own ads: the house banner, interstitial and video views of the main view. Nothing is
/// loaded, so an ad counts as cached as soon as its view exists.
/// </summary>
public class HouseAdAdManager : AdManagerBase
{
	const float HouseBannerAdHeight = 50f;

	public static Vector3 houseBannerAdVisiblePos;
	public static Vector3 houseBannerAdHiddenPos;
	public static Vector3 houseInterstitialAdVisiblePos;
	public static Vector3 houseInterstitialAdHiddenPos;

	private static HouseAdAdManager _instance;
	private static object _syncRoot = new System.Object();

	/// <summary>
	/// Applies to the next removal of the interstitial or video only.
	/// </summary>
	public bool animateHide = false;

	private HouseBannerAdView _bannerView;
	private HouseInterstitialAdView _interstitialView;
	private HouseVideoAdView _videoView;

	public static HouseAdAdManager Instance
	{
		get
		{
			if ( _instance == null )
			{
				lock ( _syncRoot )
				{
					if ( _instance == null )
						_instance = new HouseAdAdManager();
				}
			}

			return _instance;
		}
	}

	public bool IsShowingFullScreenAd
	{
		get { return _isInterstitialAdShowing || _isVideoAdShowing; }
	}

	public override void Init()
	{
		MainView mainView = RootView.Instance.MainView;
		_bannerView = mainView.houseBannerAd;
		_interstitialView = mainView.houseInterstitialAd;
		_videoView = mainView.houseVideoAdView;

		SetHouseAdPositions();
	}

	/// <summary>
	/// The screen rect is centred on the origin: for a 480-high screen the banner shows at -215 and
	/// hides at -265, and the full-screen ads show at 0 and hide one screen below, at -480.
	/// </summary>
	private void SetHouseAdPositions()
	{
		Vector2 screenSize = ScreenManager.instance.screenSize;
		float bottom = -screenSize.y / 2;

		houseBannerAdVisiblePos = new Vector3( 0, bottom + HouseBannerAdHeight / 2, -4 );
		houseBannerAdHiddenPos = new Vector3( 0, bottom - HouseBannerAdHeight / 2, -4 );
		houseInterstitialAdVisiblePos = new Vector3( 0, bottom + screenSize.y / 2, -6 );
		houseInterstitialAdHiddenPos = new Vector3( 0, bottom - screenSize.y / 2, -6 );
	}

	/// <summary>
	/// Dismissing goes through the view, so the countdown still has to end first.
	/// </summary>
	public void DismissFullScreenAd()
	{
		if ( _isVideoAdShowing )
			_videoView.Dismiss( null );
		else if ( _isInterstitialAdShowing )
			_interstitialView.Dismiss( null );
	}

	public override void DisplayBannerAd()
	{
		if ( !_isBannerAdShowing )
			_bannerView.Show();

		base.DisplayBannerAd();
	}

	protected override bool TryToHideBannerAd()
	{
		_bannerView.Hide( true );
		return true;
	}

	public override void RemoveBannerAd()
	{
		if ( _isBannerAdShowing )
			_bannerView.Hide( true );

		base.RemoveBannerAd();
	}

	protected override bool TryCacheBannerAd()
	{
		return _bannerView != null;
	}

	protected override bool IsBannerAdAvailable()
	{
		return _bannerView != null;
	}

	public override void DisplayInterstitialAd()
	{
		base.DisplayInterstitialAd();
		_interstitialView.Show();
	}

	public override void RemoveInterstitialAd()
	{
		if ( _isInterstitialAdShowing )
		{
			_interstitialView.Hide( animateHide );
			InterstitialAdDismissed();
		}

		animateHide = false;
		base.RemoveInterstitialAd();
	}

	protected override bool TryCacheInterstitialAd()
	{
		return _interstitialView != null;
	}

	protected override bool IsInterstitialAdAvailable()
	{
		return _interstitialView != null;
	}

	public override void DisplayVideoAd()
	{
		base.DisplayVideoAd();
		_videoView.Show();
	}

	public override void RemoveVideoAd( bool completedWatchingAd = true )
	{
		if ( _isVideoAdShowing )
		{
			_videoView.Hide( animateHide );
			VideoAdDismissed( completedWatchingAd );
		}

		animateHide = false;
		base.RemoveVideoAd( completedWatchingAd );
	}

	protected override bool TryCacheVideoAd()
	{
		return _videoView != null;
	}

	protected override bool IsVideoAdAvailable()
	{
		return _videoView != null;
	}
}
