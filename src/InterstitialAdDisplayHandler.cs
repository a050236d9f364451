using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// Counts multiplayer turns in ObscuredPrefs, so the count survives restarts, and decides when to
/// cache and when to flag an interstitial. Ad-free sessions skip all of this.
/// </summary>
public class InterstitialAdDisplayHandler
{
	private RemoteConfigService _remoteConfigService = RemoteConfigService.Instance;

	const string MultiplayerMovesCounterKey = "MultiplayerMovesCounterKey";

	private int MultiplayerMovesCounter
	{
		get
		{
			return ObscuredPrefs.GetInt(MultiplayerMovesCounterKey);
		}
		set
		{
			ObscuredPrefs.SetInt(MultiplayerMovesCounterKey, value);
		}
	}

	public void EnteredGame()
	{
		if(Session.Instance.IsAdFree)
		{
			return;
		}

		FigureOutCachingOrShowingGoingIntoGame();
	}

	public void CompletedTurn()
	{
		if(Session.Instance.IsAdFree)
		{
			return;
		}

		FigureOutCachingOrShowingAfterSubmitTurn();
	}

	private void FigureOutCachingOrShowingGoingIntoGame()
	{
		// If this is true, it means we just entered the game, there is still a pending interstitial from the last game, 
		// we are now about to cache a new one and the game cannot wait for it to cache before showing the previous one.
		if(AdsManager.Instance.NeedToShowPreviousInterstitialAd)
		{
			SetFlagsToShow();
		}
		else
		{
			int maxMoves = RemoteConfigService.Instance.Config.MultiplayerMovesPerInterstitial;
		
			// With maxMoves 5, caching starts when the counter reaches 4 and the ad is flagged at
			// 5.
			if(MultiplayerMovesCounter == (maxMoves - 1)) // 1 before the threshold so it gives us time to cache the interstitial
			{
				AdsManager.Instance.CacheInterstitialAd(); 
			}
			else if (MultiplayerMovesCounter >= maxMoves) 
			{
				SetFlagsToShow();
			}
		}
	}

	private void FigureOutCachingOrShowingAfterSubmitTurn()
	{
		int maxMoves = RemoteConfigService.Instance.Config.MultiplayerMovesPerInterstitial;
		// Increment before comparing, so the turn just submitted counts toward the threshold.
		MultiplayerMovesCounter++;
		
		if(MultiplayerMovesCounter == (maxMoves - 1)) // 1 before the threshold so it gives us time to cache the interstitial
		{
			AdsManager.Instance.CacheInterstitialAd(); 
		}
		else if (MultiplayerMovesCounter >= maxMoves) 
		{
			SetFlagsToShow();
			// Reset only after flagging; on game entry the counter is left alone, so the next
			// submitted turn resets it.
			ResetMultiplayerMovesCounter(maxMoves);
		}
	}

	private void SetFlagsToShow()
	{
		AdsManager.Instance.NeedToShowPreviousInterstitialAd = true;
		AdsManager.Instance.SetShowInterstitial(true);
	}

	private void ResetMultiplayerMovesCounter(int maxMoves)
	{
		// Exactly maxMoves goes to 0. Anything above goes to 1, which counts the current turn
		// again.
		if (MultiplayerMovesCounter == maxMoves)
		{
			MultiplayerMovesCounter = 0;
		}
		else // if MultiplayerMovesCounter is bigger than the max which would be weird, but whatever, reset to 1
		{
			MultiplayerMovesCounter = 1;
		}
	}
}
