using System;

/// <summary>
/// One ad slot. Caching walks the slot's waterfall tier by tier, asks the manager of each provider
/// in turn and moves on when one fails; a load reported by a manager that is no longer the current
/// one is removed. Subclasses choose the waterfall and the manager calls.
/// </summary>
public abstract class AdBase
{
	public event Action<bool> AdShowingDidChange;
	public event Action AdWillCache;
	public event Action AdDidCache;

	protected AdManagerBase _currentAdManager;
	protected bool _isCachingAd;
	protected bool _isAdCached;

	private AdProvider _currentProvider;
	private bool _isShowingAd;

	public AdType AdType { get; protected set; }

	public string AdProviderName
	{
		get { return _currentProvider != null ? _currentProvider.key : null; }
	}

	public bool IsAdCached
	{
		get { return _isAdCached; }
	}

	public bool IsCachingAd
	{
		get { return _isCachingAd; }
	}

	public bool IsCurrentlyHouseAd
	{
		get { return AdProviderName == AdsManager.HouseAdProviderKey; }
	}

	public bool IsShowingAd
	{
		get { return _isShowingAd; }
		protected set
		{
			if (_isShowingAd == value)
			{
				return;
			}

			_isShowingAd = value;

			if (AdShowingDidChange != null)
			{
				AdShowingDidChange(value);
			}
		}
	}

	protected abstract AdWaterfall Waterfall { get; }
	protected abstract bool IsAllowedToCacheAd();
	protected abstract void CacheAdFromCurrentAdManager();
	protected abstract AdManagerBase FindManagerForSpecificProvider(AdProvider adProvider);
	protected abstract void DisplayAdFromCurrentAdManager();
	protected abstract void HideAdThatIsShowing();
	protected abstract void RemoveAdThatIsShowing();
	protected abstract void RemoveIncorrectAd(AdManagerBase adManager);

	/// <summary>
	/// Called when the ad that is showing fails; by default nothing changes.
	/// </summary>
	protected virtual void HandleFailedAdRefresh()
	{
	}

	/// <summary>
	/// Each new cache starts again from the first tier.
	/// </summary>
	public void CacheAd()
	{
		if (!IsAllowedToCacheAd())
		{
			return;
		}

		Waterfall.Reset();
		_isAdCached = false;
		_isCachingAd = true;
		CacheAdFromNextProvider();
	}

	/// <summary>
	/// Providers without a manager are passed over; once every tier is tried the slot stops
	/// caching until the next CacheAd.
	/// </summary>
	private void CacheAdFromNextProvider()
	{
		_currentAdManager = null;

		while (_currentAdManager == null)
		{
			_currentProvider = Waterfall.GetNextProvider();

			if (_currentProvider == null)
			{
				_isCachingAd = false;
				return;
			}

			_currentProvider.hasBeenAttempted = true;
			_currentAdManager = FindManagerForSpecificProvider(_currentProvider);
		}

		if (AdWillCache != null)
		{
			AdWillCache();
		}

		CacheAdFromCurrentAdManager();
	}

	public void AdDidLoad(AdManagerBase adManager)
	{
		if (adManager != _currentAdManager)
		{
			RemoveIncorrectAd(adManager);
			return;
		}

		_isCachingAd = false;
		_isAdCached = true;

		if (AdDidCache != null)
		{
			AdDidCache();
		}
	}

	public void AdFailedToLoad(AdManagerBase adManager)
	{
		if (adManager != _currentAdManager)
		{
			return;
		}

		if (_isCachingAd)
		{
			CacheAdFromNextProvider();
		}
		else if (IsShowingAd)
		{
			HandleFailedAdRefresh();
		}
	}

	/// <summary>
	/// Showing is marked before the manager is asked, so listeners still see the provider that
	/// shows it.
	/// </summary>
	public void DisplayAd()
	{
		if (!_isAdCached || _currentAdManager == null)
		{
			return;
		}

		IsShowingAd = true;
		DisplayAdFromCurrentAdManager();
	}

	public void HideAd()
	{
		if (!IsShowingAd || _currentAdManager == null)
		{
			return;
		}

		HideAdThatIsShowing();
	}

	/// <summary>
	/// Removes the current manager's ad, cached or showing; a later load from that manager is then
	/// treated as incorrect.
	/// </summary>
	public void RemoveAd()
	{
		if (_currentAdManager != null)
		{
			RemoveAdThatIsShowing();
		}

		_currentAdManager = null;
		_currentProvider = null;
		ClearAd();
	}

	protected void ClearAd()
	{
		_isAdCached = false;
		_isCachingAd = false;
		IsShowingAd = false;
	}

	protected void TrackAdDisplay()
	{
		AdWaterfallConfigService.Instance.TrackAdDisplay(Waterfall);
	}
}
