/// <summary>
/// Shows a video ad before a blitz match and moves on according to how the ad ended. Opening the
/// screen normally asks AdsManager to show the ad behind a loading indicator. A fully watched ad
/// re-caches the next ad and pushes blitz matching with the match. An unfinished ad goes back,
/// after an alert unless a purchase is under way. When reached through the back button, the screen
/// leaves after 0.3 seconds, and only if the player is ad-free.
/// </summary>
public class PrepareVideoAdViewController : ViewController
{
	public Match match;

	public void Awake()
	{
		// Subscribed in Awake, renewed in ViewDidAppear and removed in ViewDidDisappear, so this
		// screen hears ad results whenever it is shown.
		AdsManager.FinishedWatchingVideoAd += FinishedWatchingVideoAdEventHandler;
		AdsManager.DidNotFinishWatchingVideoAd += DidNotFinishWatchingVideoAdEventHandler;
	}

	public override void ViewDidAppear(bool fromBackButton)
	{
		base.ViewDidAppear(fromBackButton);

		// Removing before adding leaves exactly one subscription per event, even though Awake
		// already subscribed.
		AdsManager.FinishedWatchingVideoAd -= FinishedWatchingVideoAdEventHandler;
		AdsManager.DidNotFinishWatchingVideoAd -= DidNotFinishWatchingVideoAdEventHandler;
		AdsManager.FinishedWatchingVideoAd += FinishedWatchingVideoAdEventHandler;
		AdsManager.DidNotFinishWatchingVideoAd += DidNotFinishWatchingVideoAdEventHandler;

		if (fromBackButton)
		{
			BackToPreviousViewIfComingFromBackButtonAndAdFree();
		}
		else
		{
			ShowVideoAd();
		}
	}

	public override void ViewDidDisappear()
	{
		AdsManager.FinishedWatchingVideoAd -= FinishedWatchingVideoAdEventHandler;
		AdsManager.DidNotFinishWatchingVideoAd -= DidNotFinishWatchingVideoAdEventHandler;
		RootView.Instance.adsColliderBlocker.SetActive( false );
		base.ViewDidDisappear();
	}

	private void BackToPreviousViewIfComingFromBackButtonAndAdFree()
	{
		if (Session.Instance.IsAdFree)
		{
			DelayedLambda(0.3f, delegate() { Back();});
		}
	}

	private void ShowVideoAd()
	{
		Successometer.Instance.Show("Loading...");
		AdsManager.Instance.ShowVideoAd = true;
	}

	private void FinishedWatchingVideoAdEventHandler()
	{
		AdsManager.Instance.CacheVideoAdIfNotAdFree();
		GoToBlitzMatchingView();
	}

	private void DidNotFinishWatchingVideoAdEventHandler(bool isPurchasing)
	{
        if (isPurchasing)
        {
            Back();
        }
        else
        {
            Alert.Instance.Show("Whoops!", "You cannot play blitz mode unless you watch the entire video ad.", delegate(int buttonIndex ) {
                Back();
            }, false);
        }
	}

	private void GoToBlitzMatchingView()
	{
		Push(RootView.Instance.AppNavController.BlitzMatchingViewController, delegate(ViewController vc) {
			var blitzMatchingVC = vc as BlitzMatchingViewController;
			if (blitzMatchingVC != null)
			{
				blitzMatchingVC.match = match as BlitzMultiplayerMatch;
			}
		});
	}

	/// <summary>
	/// Hides the loading indicator at once and clears the ad request before allowing the back
	/// navigation.
	/// </summary>
	public override bool ShouldGoBack()
	{
		Successometer.Instance.Hide(0);
		AdsManager.Instance.ShowVideoAd = false;
		return true;
	}
}
