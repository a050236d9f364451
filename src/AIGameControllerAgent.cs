/*
 * Runs a single-player game against the computer on top of the base agent. When the game appears
 * it builds an AIGame from the current AIMatch, then either starts fresh or restores saved data.
 * It also hooks the game-over rematch button and decides when interstitial ads are cached or
 * flagged. Saving copies both scores and the archived board into the match before LocalUser stores
 * it. Rematch copies the match settings into a new match and restarts play.
 */
using System;


using LitJson;

public class AIGameControllerAgent : BaseAIGameControllerAgent
{
	/// <summary>
	/// Counts rounds won while this agent lives; RoundWon uses whether it is odd, so Block games
	/// flag an ad only every other round.
	/// </summary>
	int _roundCounter = 0;

	#region Events
		
    public override void GameDidAppear()
    {
		base.GameDidAppear();
		
		// Built before either branch below, so there is a game for them to start or restore.
		GameController.game = new AIGame(AIMatch);
		
		// A match with no data has never been archived by SaveGame, so it starts a new game;
		// otherwise the stored state is restored.
		if(AIMatch.data == null)
		{
			AIGame.NewGame();
		}
		else
		{
			GameController.LoadSavedGame();
		}
		
		// Removed again in GameWillDisappear, so the handler is attached once per appearance.
		GameView.aiGameOverModal.DidClickRematch += Rematch;
    	
		FigureOutInterstitialAdCachingOrShowingGoingIntoGame();
	}

	#region Interstitial Ad Stuff

	void FigureOutInterstitialAdCachingOrShowingGoingIntoGame()
	{
		if (!Session.Instance.IsAdFree)
		{ 
			// Only re-flags an ad left pending from earlier; entering with nothing pending flags
			// nothing.
			if (AdsManager.Instance.NeedToShowPreviousInterstitialAd)
			{
				SetFlagsToShowInterstitialAd();
			}
		}
	}

	void SetFlagsToShowInterstitialAd()
	{
		// Both the pending flag and the show flag are set, so an ad not yet shown is still pending
		// at the next game entry check above.
		AdsManager.Instance.NeedToShowPreviousInterstitialAd = true;
		AdsManager.Instance.SetShowInterstitial(true);
	}

	#endregion
	
	public override void GameWillDisappear()
	{
    	GameView.aiGameOverModal.DidClickRematch -= Rematch;
		base.GameWillDisappear();
	}
	
	public override void HandleGameLoaded()
	{
		// A finished game skips the base load handling and the ad caching.
		if(AIGame.IsOver) return;
		
		base.HandleGameLoaded();
		
		CacheInterstitialIfNeeded();
	}
	
	public override void SaveGame()
	{
		Melvenex.Assert.IsNotNull(AIMatch, "AIMatch");
		Melvenex.Assert.IsNotNull(AIGame, "AIGame");
		Melvenex.Assert.IsNotNull(AIGame.GoodGuy, "GoodGuy");
		Melvenex.Assert.IsNotNull(AIGame.BadGuy, "BadGuy");
		
		// A finished game is not archived again, but SaveCompleted is still called so the save
		// flow ends the same way on both paths.
		if(AIGame.IsOver)
		{
			GameController.SaveCompleted();
			return;
		}
		
		int playerScore = AIGame.GoodGuy.Score;
		int aiScore = AIGame.BadGuy.Score;
		
		AIMatch.PlayerScore = playerScore;
		AIMatch.AIScore = aiScore;
		AIMatch.updatedDate = DateTime.UtcNow;
		
		// Scores and timestamp are set on the match before the board archive, and LocalUser then
		// stores the whole match with all three.
		AIMatch.data = GameController.gameSaver.ArchiveSavedGame();
		
		LocalUser.Instance.SaveAIMatch(AIMatch);
		
		GameController.SaveCompleted();
	}
	
	public override void SubmitTurn()
	{
		base.SubmitTurn();

		CacheInterstitialIfNeeded();
	}
	
	public void CacheInterstitialIfNeeded()
	{
		if (!Session.Instance.IsAdFree) 
		{
			// Caching starts once either player is down to one bone, so an ad is loaded before the
			// next RoundWon asks for it.
			if(AIGame.GoodGuy.Bones.Count == 1 || AIGame.BadGuy.Bones.Count == 1)
			{
				AdsManager.Instance.CacheInterstitialAd();
			}
		}       
	}
	
	public override void RoundWon()
	{
		_roundCounter += 1;
		
		// For Block, counts 1 and 3 pass while 2 and 4 do not; for every other variant each round
		// passes. No ad is flagged if the round also ended the game.
		if((_roundCounter % 2) == 1 || AIMatch.Variant != Match.VariantType.Block)
		{
			if(!GameController.game.IsOver)
			{
				SetFlagsToShowInterstitialAd();
			}
		}
	}
	
	public override void GameWon()
	{
		base.GameWon();
		
		int playerScore = AIGame.GoodGuy.Score;
		int opponentScore = AIGame.BadGuy.Score;
		
		bool didWin = false;
		// A tie counts as a loss.
		if(playerScore > opponentScore)
		{
			didWin = true;
		}
		
		AnalyticsManager.Instance.TrackMatchEvent(AnalyticsKey.MatchComplete, AIMatch, didWin ? AnalyticsKey.MatchDetailWin : AnalyticsKey.MatchDetailLoss);
	}
	
	#endregion
	
	public override void LoadMatch()
	{
		GameController.game = new AIGame(AIMatch);
	}
	
	public void Rematch()
	{
		AIMatch newMatch = new AIMatch();
		newMatch.Variant = AIMatch.Variant;
		newMatch.WinScoreLevel = AIMatch.WinScoreLevel;
		newMatch.Difficulty = AIMatch.Difficulty;
			
		// The new match joins the user's list before loading; NewGame then starts it empty, like
		// the no-data path in GameDidAppear.
		LocalUser.Instance.AIMatches.Add(newMatch);
		GameController.LoadMatch(newMatch);
		AIGame.NewGame();
		
		AnalyticsManager.Instance.TrackMatchEvent(AnalyticsKey.StartMatch, AIMatch, AnalyticsKey.MatchDetailRematch);

		// The rating prompt waits three seconds, after the new game has been set up.
		AutoInstantiatingSingleton<CoroutineProxy>.Instance.DelayedLambda(3f, () => 
			{
				RatePrompt.PromptIfNeeded();
			});
	}
}
