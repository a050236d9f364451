/*
 * Drives the casual turn-based multiplayer game screen on top of the base controller. When the
 * game appears it records the open match's update time, queues the player's other my-turn matches
 * and hooks the game-over modal's rematch buttons, which are unhooked when it disappears. Ended
 * matches stop polling and set up the game-over modal, and loading an ended match first resolves
 * any rematch through its rematch UUID. After a turn or a skipped or declined rematch,
 * GetNextMatch walks the queue, refetching when it runs dry, and offers the next match through a
 * call-to-action that NextMatch later loads.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class CasualMultiplayerGameControllerAgent : MultiplayerGameControllerAgent
{

	/// <summary>
	/// Match offered by the last call-to-action; GetNextMatch sets it and NextMatch loads and
	/// clears it.
	/// </summary>
	private MultiplayerMatch _nextMatch;

	/// <summary>
	/// Update time of the open match, captured in GameDidAppear; FilterNextGameMatches does nothing
	/// while it is null.
	/// </summary>
	private DateTime? _thisMatchDate;
	/// <summary>
	/// Other my-turn matches in the order they will be offered; null until filtered, and reset to
	/// null when the game disappears so the next GetNextMatch refetches.
	/// </summary>
	private Queue<MultiplayerMatch> _nextMatches;

	private InterstitialAdDisplayHandler _interstitialAdDisplayHandler;

	/// <summary>
	/// Delayed rematch lookups done so far for the losing player; set back to 0 once the retries
	/// run out.
	/// </summary>
	private int _checkRematchCount;

	public CasualMultiplayerGameControllerAgent()
	{
		_interstitialAdDisplayHandler = new InterstitialAdDisplayHandler();
	}

	/// <summary>
	/// True only for TimeExpired and Quit; any other non-active status is treated as a normal
	/// completion.
	/// </summary>
	private bool IsMatchExpiredOrResigned
	{
		get
		{
			return MultiplayerMatch.status == MultiplayerMatch.Status.TimeExpired
				|| MultiplayerMatch.status == MultiplayerMatch.Status.Quit;
		}
	}

	public override void GameDidAppear()
	{
		// Set before filtering, since FilterNextGameMatches splits the other matches around this
		// date.
		_thisMatchDate = MultiplayerMatch.updatedDate;
		FilterNextGameMatches();

		base.GameDidAppear();

		_interstitialAdDisplayHandler.EnteredGame();

		// Every handler added here is removed in GameWillDisappear, so each appear must be paired
		// with a disappear or the buttons would fire twice.
		GameView.casualGameOverModal.DidClickCreateRematch += Rematch;
		GameView.casualGameOverModal.DidClickDontCreateRematch += DontCreateRematch;
		GameView.casualGameOverModal.DidClickAcceptRematch += AcceptRematch;
		GameView.casualGameOverModal.DidClickDeclineRematch += DeclineRematch;
	}

	public override void GameWillDisappear()
	{
		_nextMatches = null;

		GameView.casualGameOverModal.DidClickCreateRematch -= Rematch;
		GameView.casualGameOverModal.DidClickDontCreateRematch -= DontCreateRematch;
		GameView.casualGameOverModal.DidClickAcceptRematch -= AcceptRematch;
		GameView.casualGameOverModal.DidClickDeclineRematch -= DeclineRematch;

		GameView.endOfGameMessage.Reset();

		base.GameWillDisappear();
	}

	public override void SubmitTurn()
	{
		// Returns without submitting while MultiplayerGame.IsGoodGuysTurn is true.
		if (MultiplayerGame.IsGoodGuysTurn) {
			return;
		}
		base.SubmitTurn();
	}

	protected override void HandleNonActiveMatch()
	{
		StopPolling(false);

		if (IsMatchExpiredOrResigned) {
			ShowQuitOrExpiredModal();
		} else {
			GameView.casualGameOverModal.GameEnded = MultiplayerGameOverModal.GameEndedType.Completed;
		}
	}

	private void ShowQuitOrExpiredModal()
	{
		GameView.casualGameOverModal.PlayerWon = MultiplayerMatch.localParticipant.DidIWin();
		if (MultiplayerMatch.status == MultiplayerMatch.Status.Quit) {
			GameView.casualGameOverModal.GameEnded = MultiplayerGameOverModal.GameEndedType.Resigned;
		} else if (MultiplayerMatch.status == MultiplayerMatch.Status.TimeExpired) {
			GameView.casualGameOverModal.GameEnded = MultiplayerGameOverModal.GameEndedType.Expired;
		} else {
			GameView.casualGameOverModal.GameEnded = MultiplayerGameOverModal.GameEndedType.Completed;
		}

		NotificationCenter.Instance.PostNotification(NotificationType.GameQuitOrExpired);
	}

	public override void LoadSavedGame()
	{
		// Active matches load directly; ended matches first acknowledge a pending quit, ignoring
		// the response, then check whether a rematch exists.
		if (MultiplayerMatch.IsActiveStatus(MultiplayerMatch.status)) {
			GameController.LoadSavedGame();
		} else {
			if (MultiplayerMatch.needsQuitAcknowledgement) {
				MultiplayerMatch.AcknowledgeMatchEnd((ModelResponse response) => {
				});
			}
			if (String.IsNullOrEmpty(MultiplayerMatch.rematchUUID)) {
				GameView.casualGameOverModal.HasBeenRematched = false;
				// Clears any rematch left from an earlier match so the modal's buttons cannot act
				// on it.
				_rematchingMatch = null;
				GameController.LoadSavedGame();
			} else {
				FetchMatchWithRematchUUID((ModelResponse response) => {
					// The screen may have closed while the fetch ran; a null match means there is
					// nothing left to update.
					if (MultiplayerMatch == null) {
						return;
					}
					// A failed fetch still loads the saved game, only without the rematched state;
					// FetchMatchWithRematchUUID has already cleared _rematchingMatch in that case.
					if (response.IsSuccess) {
						GameView.casualGameOverModal.HasBeenRematched = true;
					} else {
						GameView.casualGameOverModal.HasBeenRematched = false;
					}
					GameController.LoadSavedGame();
				});
			}
		}
	}

	protected override void HandleCompletedTurn()
	{
		base.HandleCompletedTurn();

		_interstitialAdDisplayHandler.CompletedTurn();
		GetNextMatch(false);
	}

	public override void ResignGame(Action<bool> resigned)
	{
		// An ended match reports false at once, without showing the confirmation alert.
		if (!MultiplayerMatch.IsActiveStatus(MultiplayerMatch.status)) {
			resigned(false);
			return;
		}
		ConfirmResigningGame(resigned);
	}

	private void ConfirmResigningGame(Action<bool> resigned)
	{
		string message = "Resigning this game will count as a loss in your stats. Are you sure you want to resign?";
		// Only index 1, the Resign button, goes on to quit; any other index reports false.
		Alert.Instance.Show("Resign?", message, "Cancel", "Resign", (int buttonIndex) => {
			if (buttonIndex == 1) {
				QuitAndExitGame(resigned);
			} else {
				resigned(false);
			}
		}, false);
	}

	/// <summary>
	/// Waits 0.4 seconds, then quits; the game is exited only if the quit succeeded, and the
	/// callback always receives the result.
	/// </summary>
	private void QuitAndExitGame(Action<bool> resigned)
	{
		float delay = 0.4f;
		AutoInstantiatingSingleton<CoroutineProxy>.Instance.DelayedLambda(delay, () => {
			QuitGame((bool success) => {
				if (success) {
					ExitGame(null);
				}
				resigned(success);
			});
		});
	}

	private void QuitGame(Action<bool> success)
	{
		Successometer.Instance.Show("Resigning...");

		MultiplayerMatch.Quit((ModelResponse response) => {
			if (response.IsSuccess) {
				Successometer.Instance.SucceedAndHide();
				success(true);
			} else {
				// A timeout and any other failure hide the progress indicator differently, but
				// both report false.
				if (response.IsTimeout) {
					Successometer.Instance.TimeoutAndHide();
				} else {
					Successometer.Instance.FailAndHide();
				}
				success(false);
			}
		});
	}

	public void Rematch()
	{
		if (MultiplayerMatch == null) {
			return;
		}

		// Polling stays stopped during the lookup; CreateRematch restarts it once the new match
		// starts.
		StopPolling(false);

		Successometer.Instance.Show("Rematching");

		MultiplayerMatch.GetRematch((MultiplayerMatch rematch) => {
			if (MultiplayerMatch == null) {
				return;
			}

			bool trackEvent = true;
			// An existing rematch is accepted at once. With none, the winner creates one, while
			// the loser checks again: at count 0 and 1 it waits RematchPollingFrequency, bumps the
			// count and retries, and at count 2 it resets to 0 and creates. So a loser looks three
			// times in all before creating.
			if (rematch != null) {
				_rematchingMatch = rematch;
				AcceptRematch(true);
			} else {
				_rematchingMatch = null;
				if (MultiplayerMatch.localParticipant.DidIWin()) {
					CreateRematch();
				} else {
					if (_checkRematchCount < 2) {
						// A scheduled retry skips the MatchComplete event, so the event is tracked
						// once, on the final pass.
						trackEvent = false;
						AutoInstantiatingSingleton<CoroutineProxy>.Instance.DelayedLambda(RemoteConfigService.Instance.Config.RematchPollingFrequency, () => {
							_checkRematchCount++;
							Rematch();
						});
					} else {
						_checkRematchCount = 0;
						CreateRematch();
					}
				}
			}

			if (!trackEvent) {
				return;
			}
			AnalyticsManager.Instance.TrackMatchEvent(AnalyticsKey.MatchComplete, MultiplayerMatch, AnalyticsKey.MatchDetailRematch);
		});
	}

	protected void CreateRematch()
	{
		if (MultiplayerMatch.Opponent == null) {
			return;
		}
		// The new match copies the opponent, variant and win score level of the current one.
		MultiplayerMatch rematch = new CasualMultiplayerMatch(MultiplayerMatch.Opponent);
		rematch.Variant = MultiplayerMatch.Variant;
		rematch.WinScoreLevel = MultiplayerMatch.WinScoreLevel;

		rematch.Start((ModelResponse response) => {
			if (Successometer.Instance.isVisible) {
				Successometer.Instance.Hide();
			}

			if (rematch == null) {
				return;
			}

			if (response.IsSuccess) {
				GameController.LoadMatch(rematch);
				MultiplayerGame.NewGame();
				StartPolling();
				AnalyticsManager.Instance.TrackMatchEvent(AnalyticsKey.StartMatch, MultiplayerMatch, AnalyticsKey.MatchDetailRematch);
			} else {
				HandleBadNetworkStatus(response);
			}
		});
	}

	private void FetchMatchWithRematchUUID(Action<ModelResponse> completion)
	{
		// Built from the UUID alone and filled by FetchData; a failed fetch sets it back to null.
		_rematchingMatch = new CasualMultiplayerMatch();
		_rematchingMatch.uuid = MultiplayerMatch.rematchUUID;
		_rematchingMatch.FetchData((ModelResponse response) => {
			if (MultiplayerMatch == null) {
				return;
			}
			if (!response.IsSuccess) {
				_rematchingMatch = null;
			}
			if (completion != null) {
				completion(response);
			}
		});
	}

	public void DontCreateRematch()
	{
		GetNextMatch(false);
	}

	public void AcceptRematch()
	{
		AcceptRematch(true);
	}

	public void DeclineRematch()
	{
		AcceptRematch(false);
	}

	protected void AcceptRematch(bool accept)
	{
		// Needs _rematchingMatch set by Rematch or FetchMatchWithRematchUUID. It is cleared after
		// a successful answer and left in place after a failed one.
		_rematchingMatch.Accept(accept, (ModelResponse response) => {
			if (Successometer.Instance.isVisible) {
				Successometer.Instance.Hide();
			}
			if (MultiplayerMatch == null) {
				return;
			}
			if (response.IsSuccess) {
				if (accept) {
					GameController.LoadMatch(_rematchingMatch);
					ReloadMatchData();
					AnalyticsManager.Instance.TrackMatchEvent(AnalyticsKey.StartMatch, MultiplayerMatch, AnalyticsKey.MatchDetailRematch);
				} else {
					Toast.Instance.Show("Declined");
					GetNextMatch(false);
				}
				_rematchingMatch = null;
			} else {
				HandleBadNetworkStatus(response);
			}
		});
	}

	public void GetNextMatch(bool forceRefresh = false)
	{
		// A match found among the completed ones offers no next match.
		if (IsInCompletedMatches()) {
			return;
		}

		// Fetches when forced or when the queue is missing or empty, then refilters; an empty
		// result leads to HandleNoNextMatch, otherwise the recursive call with false dequeues from
		// the now non-empty queue. A failed fetch shows nothing.
		if (forceRefresh || _nextMatches == null || _nextMatches.Count == 0) {
			LocalUser.Instance.FetchMultiplayerMatches((ModelResponse response) => {
				if (MultiplayerMatch == null) {
					return;
				}
				if (!response.IsSuccess) {
					return;
				}
				FilterNextGameMatches();
				if (_nextMatches == null || _nextMatches.Count == 0) {
					HandleNoNextMatch();
				} else {
					GetNextMatch(false);
				}
			});
		} else {
			// Each call consumes one queued entry, so repeated calls step through the matches in
			// queue order.
			_nextMatch = _nextMatches.Dequeue();
			if (_nextMatch == null || _nextMatch == MultiplayerMatch) {
				HandleNoNextMatch();
				return;
			}

			if (MultiplayerMatch == null) {
				return;
			}

			// Challenged matches get the challenge call-to-action; every other status gets the
			// next-game one.
			if (_nextMatch.status == MultiplayerMatch.Status.Challenged) {
				GameView.SetupNextGameLayout();
				GameView.ctaViewManager.Show(CTAViewManager.CTAView.ChallengeGame, _nextMatch);
			} else {
                GameView.SetupNextGameLayout();
				GameView.ctaViewManager.Show(CTAViewManager.CTAView.NextGame, _nextMatch);
			}

			// Kept set after the CTA is shown; NextMatch asserts it is set, loads it and clears it.
		}
	}

	private bool IsInCompletedMatches()
	{
		if (LocalUser.Instance.CompletedMultiplayerMatches != null) {
			for (int i = 0; i < LocalUser.Instance.CompletedMultiplayerMatches.Count; i++) {
				// Entries are matched by uuid; anything that is not a CasualMultiplayerMatch is
				// skipped.
				CasualMultiplayerMatch match = LocalUser.Instance.CompletedMultiplayerMatches[i] as CasualMultiplayerMatch;
				if (match == null) {
					continue;
				}
				if (match.uuid == MultiplayerMatch.uuid) {
					return true;
				}
			}
		}
		return false;
	}

	private void HandleNoNextMatch()
	{
		ShowNewGameCTAIfNeeded();
		// The rate prompt is only tried when no interstitial ad is due.
		if (!AdsManager.Instance.ShouldShowInterstitialAd) {
			RatePrompt.PromptIfNeeded();
		}
	}

	private void ShowNewGameCTAIfNeeded()
	{
		if (User.AllUsers.Count > 0) {
			// After a 1 second delay, shows the end-of-game message for the open match, and only
			// while User.AllUsers is non-empty.
			AutoInstantiatingSingleton<CoroutineProxy>.Instance.DelayedLambda(1f, () => {
				if (MultiplayerMatch == null) {
					return;
				}
				GameView.endOfGameMessage.Show(MultiplayerMatch.uuid);
			});
		}
	}

	private void FilterNextGameMatches()
	{
		// Either missing input leaves _nextMatches as it was.
		if (LocalUser.Instance.MyTurnMultiplayerMatches == null) {
			return;
		}
		if (_thisMatchDate == null) {
			return;
		}

		_nextMatches = new Queue<MultiplayerMatch>();
		List<MultiplayerMatch> newerMatches = new List<MultiplayerMatch>();
		List<MultiplayerMatch> olderMatches = new List<MultiplayerMatch>();
		foreach (MultiplayerMatch match in LocalUser.Instance.MyTurnMultiplayerMatches) {
			// The open match is excluded by reference, and a match without an update date counts
			// as newer. Example: with this match at 10:00 and others at 9:00, 9:30, 11:00 and
			// undated, older holds 9:00 and 9:30 and newer holds 11:00 and the undated one; each
			// list is sorted with the same comparator and older ones are queued first.
			if (match != MultiplayerMatch) {
				if (match.updatedDate != null && _thisMatchDate != null && match.updatedDate.Value <= _thisMatchDate.Value) {
					olderMatches.Add(match);
				} else {
					newerMatches.Add(match);
				}
			}
		}

		olderMatches.Sort((MultiplayerMatch x, MultiplayerMatch y) => {
			return Comparators.CompareByNullableDateTime(x.updatedDate, y.updatedDate);
		});
		newerMatches.Sort((MultiplayerMatch x, MultiplayerMatch y) => {
			return Comparators.CompareByNullableDateTime(x.updatedDate, y.updatedDate);
		});

		foreach (MultiplayerMatch match in olderMatches) {
			_nextMatches.Enqueue(match);
		}
		foreach (MultiplayerMatch match in newerMatches) {
			_nextMatches.Enqueue(match);
		}
	}

	public void NextMatch(Button button)
	{
		if (!Melvenex.Assert.IsNotNull(_nextMatch, string.Empty)) {
			return;
		}

		GameController.LoadMatch(_nextMatch);
		_nextMatch = null;
		// Any pending rematch is dropped together with the offered match once another match is
		// loaded.
		_rematchingMatch = null;
		RootView.Instance.CloseChat();
	}
}
