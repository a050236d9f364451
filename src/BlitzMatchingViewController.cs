/*
 * Runs the waiting screen for a Blitz match until the game can start or the user leaves. On
 * appearing it resumes a match whose ID is stored as pending, asks the server for a random match,
 * or checks that the chosen opponent is free and then creates a challenge. PollForMatchStatus then
 * asks for the match status at a remote-config interval until the match is declined, expired or
 * ready. Once joined, FetchMatchData starts the game or, with no data yet, PollForMatchUpdate
 * waits for the opponent's first update. Failures go through HandleNonSuccessResponse and
 * HandleBlitzResponseError, which show alerts offering back or retry. Leaving through
 * GoBackToMatchSetupView clears the pending ID and lets ShouldGoBack pass.
 */
using UnityEngine;
using System.Collections;
using System;

public class BlitzMatchingViewController : ViewController
{
	/// <summary>
	/// None is set on appearing; Challenged is set while a request is out or while the local
	/// challenger waits; Joined is set once accepting or once the match is open, and it disables
	/// cancelling.
	/// </summary>
	public enum MatchingStatus { Challenged, Joined, None };
	
	public event Action<BlitzMatchingViewController> MatchingStatusDidChange;
	public event Action<BlitzMatchingViewController> IsOpponentOnlineDidChange;
	
	private MatchingStatus _matchingStatus = MatchingStatus.None;
	public MatchingStatus CurrentMatchingStatus {
		get {
			return _matchingStatus;
		}
		// Repeated values are ignored, so the event and the cancel button update only on a real
		// change; assigning None when it is already None leaves the button as it was.
		private set {
			if (_matchingStatus == value) {
				return;
			}
			
			_matchingStatus = value;
			
			if (MatchingStatusDidChange != null) {
				MatchingStatusDidChange(this);
			}
			
			ChangeCancelButtonState();
		}
	}
	
	public Button cancelFindMatchButton;
	public Label titleMatchTypeLabel;
	
	/// <summary>
	/// Set once the user confirms the cancel, so later taps on cancel or back are ignored while the
	/// cancel request runs; cleared in ViewDidAppear.
	/// </summary>
	private bool _isCancelingMatch = false;
	/// <summary>
	/// Set only by ResetForGoingBack; while it is false, ShouldGoBack refuses navigation.
	/// </summary>
	private bool _hasConfirmedBack = false;
	private bool _hasBeenOnlineBefore = false;

	[HideInInspector]
	public BlitzMultiplayerMatch match;

	private RemoteConfigService _remoteConfigService;
	private bool _isOpponentOnline = false;
	
	/// <summary>
	/// Refreshed from each successful status poll; the event fires only when the value flips.
	/// </summary>
	public bool IsOpponentOnline {
		get {return _isOpponentOnline;}
		private set {
			if (_isOpponentOnline == value) {
				return;
			}
			
			_isOpponentOnline = value;
			
			if (IsOpponentOnlineDidChange != null) {
				IsOpponentOnlineDidChange(this);
			}
			
		}
	}

	public void Awake()
	{
		_remoteConfigService = RemoteConfigService.Instance;
		// The cancel button and a refused back press lead to the same confirmation.
		cancelFindMatchButton.OnTap += ConfirmCancelFindingMatch;
		cancelFindMatchButton.State = Button.StateType.Normal;
	}

	public override void ViewWillAppear()
	{
		base.ViewWillAppear();
		// match must be assigned before the view appears, since its variant text fills the title
		// here.
		titleMatchTypeLabel.text = match.VariantString.ToUpper();
		CurrentMatchingStatus = MatchingStatus.None;
	}

	public override void ViewDidAppear(bool fromBackButton)
	{
		base.ViewDidAppear(fromBackButton);
		// Reset so that a reopened screen can cancel and block back navigation again.
		_hasConfirmedBack = false;
		_isCancelingMatch = false;
		SetupBlitzMatch();
	}
	
	public override void ViewDidDisappear()
	{
		if (Alert.Instance.IsVisible) {
			Alert.Instance.Hide();
		}
		base.ViewDidDisappear();
	}

	/// <summary>
	/// Back passes only after GoBackToMatchSetupView has run. While Joined it is refused with no
	/// prompt; in any other state it is refused, but the cancel confirmation opens, and its Yes
	/// path leads back.
	/// </summary>
	public override bool ShouldGoBack()
	{
		if (_hasConfirmedBack) {
			return true;
		}

		if (_matchingStatus == MatchingStatus.Joined) {
			return false;
		} else {
			ConfirmCancelFindingMatch(null);
			return false;
		}
	}

	private void SetupBlitzMatch()
	{
		// A pending ID in LocalUser means an earlier challenge or search is still waiting, so
		// polling resumes on that match instead of making a new one.
		if (LocalUser.Instance.HasPendingBlitzMatch) {
			match.uuid = LocalUser.Instance.BlitzPendingMatchID;
			StartCoroutine(PollForMatchStatus());
		} else if (match != null) {
			if (match.isRandom) {
				FindRandomMatch();
			} else {
				CreateMatchIfOpponentAvailable();
			}
		}
	}
	
	private void CreateMatchIfOpponentAvailable()
	{
		// With no opponent user there is no online status to check, so the error alert returns to
		// the game list.
		if (match.opponentParticipant.User == null) {
			Alert.Instance.Show("Oops!", "There was an error. Try again.", delegate(int buttonIndex) {
				RootView.Instance.GoToGameListView(true);
			}, false);
			return;
		} 

		match.opponentParticipant.User.FetchOnlineStatus(delegate(ModelResponse response) {
			if (response.IsSuccess) {
				// A null ID means the opponent is in no Blitz match, so the challenge is created;
				// an ID for another match means they are busy.
				string matchID = match.GetOpponentOnlineStatusMatchID();
				if (matchID == null) {
					CreateMatch();
				} else if (matchID != match.uuid) {
					string message = "They're in a Blitz match. Try again soon.";
					Alert.Instance.Show("Not Now!", message, delegate(int buttonIndex) {
						GoBackToMatchSetupView();
					}, false);
				}
			} else {
				// Retry repeats the whole check, including the online status request.
				HandleNonSuccessResponse(response, "There was an error!", delegate {
					CreateMatchIfOpponentAvailable();
				});
			}
		});	
	}

	private void CreateMatch()
	{
		// The status is set before the request, so the cancel button stays enabled while the match
		// is being created.
		CurrentMatchingStatus = MatchingStatus.Challenged;
		match.CreateMatch(delegate(ModelResponse response) {
			if (response.IsSuccess) {
				// Storing the new uuid as pending lets SetupBlitzMatch resume polling for it if
				// the screen opens again.
				LocalUser.Instance.BlitzPendingMatchID = match.uuid as string;
				StartCoroutine(PollForMatchStatus());
			} else {
				HandleNonSuccessResponse(response, "There was a problem creating the match.", delegate {
					CreateMatch();
				});
			}
		});
	}

	private void FindRandomMatch()
	{
		CurrentMatchingStatus = MatchingStatus.Challenged;
		match.FetchRandom(delegate(ModelResponse response) {
			if (response.IsSuccess) {
				LocalUser.Instance.BlitzPendingMatchID = match.uuid;
				StartCoroutine(PollForMatchStatus());
			} else {
				HandleNonSuccessResponse(response, "There was a problem finding a match.", delegate {
					FindRandomMatch();
				});
			}
		});
	}

	private void AcceptMatch()
	{
		// Joined is set before the request, so cancelling is already disabled even while a retry
		// alert is shown.
		CurrentMatchingStatus = MatchingStatus.Joined;
		match.AcceptMatch(delegate(ModelResponse response) {
			if (response.IsSuccess) {
				FetchMatchData();
			} else {
				HandleNonSuccessResponse(response, "Couldn't connect to server.", delegate() {
					AcceptMatch();
				});
			}
		});
	}

	/// <summary>
	/// Each pass fires a request and then waits, so replies can come in after the next request has
	/// gone out; once a reply has set the stop flag, the replies still in flight are ignored.
	/// </summary>
	private IEnumerator PollForMatchStatus()
	{
		bool continuePollingForMatchStatus = true;
		while(continuePollingForMatchStatus)
		{
			match.FetchMatchStatus(delegate(ModelResponse response) {
				if (!continuePollingForMatchStatus) {
					return;
				}
				// A disabled view stops the loop quietly, with no alert.
				if (!this.Enabled) {
					continuePollingForMatchStatus = false;
					return;
				}

				if (response.IsSuccess) {
					UpdateIsOpponentOnline();
					// The checks run in order and short-circuit, so only the first that matches
					// acts; each returns true once it has handed control to an alert or the next
					// step.
					if (CheckForDeclinedMatch() || CheckForTimedOutMatch() || CheckForOpponentReady()) {
						continuePollingForMatchStatus = false;
						return;
					} 
				} else if (HandleBlitzResponseError(response)) {
					continuePollingForMatchStatus = false;
					return;
				}
			});
			
			// The interval is read on each pass, so a changed remote value applies from the next
			// wait.
			yield return new WaitForSeconds(RemoteConfigService.Instance.Config.BlitzMatchmakingPollingFrequency);
		}
	}

	private bool CheckForDeclinedMatch() {
		if (match.status != MultiplayerMatch.Status.Declined) {
			return false;
		}
		Alert.Instance.Show("Declined", "They declined the match!", "Ok", delegate(int buttonIndex) {
			GoBackToMatchSetupView();
		}, false);
		return true;
	}

	private bool CheckForTimedOutMatch() {
		if (match.status != MultiplayerMatch.Status.TimeExpired) {
			return false;
		}
		// Index 1 is Cancel and goes back; index 0 is Challenge, which runs CreateMatch on the
		// same match object.
		Alert.Instance.Show("Match Expired!", "Try again?", "Challenge", "Cancel", delegate(int buttonIndex) {
			if (buttonIndex == 1) {
				GoBackToMatchSetupView();
			} else {
				CreateMatch();
			}
		}, false);
		return true;
	}

	private bool CheckForOpponentReady() {
		// Challenged with the local user as challenger keeps status Challenged and returns false,
		// so polling goes on; Challenged for the other side accepts and stops polling; Open joins
		// and fetches data; any other status returns false.
		switch (match.status) {
		case MultiplayerMatch.Status.Challenged:
			if (match.IsLocalUserChallenger) {
				CurrentMatchingStatus = MatchingStatus.Challenged;
			} else {
				AcceptMatch();
				return true;
			}
			break;
		case MultiplayerMatch.Status.Open:
			CurrentMatchingStatus = MatchingStatus.Joined;
			FetchMatchData();
			return true;
		}
		return false;
	}

	private void FetchMatchData()
	{
		match.FetchData(delegate(ModelResponse response) {
			if (!this.Enabled) {
				return;
			}

			if (response.IsSuccess) {
				// isLocalParticipantsTurn tells MatchTimedOut whether the local user let the match
				// expire.
				if (match.status == MultiplayerMatch.Status.TimeExpired) {
					MatchTimedOut(match.isLocalParticipantsTurn);
				} else if (match.data != null || match.isLocalParticipantsTurn) {
					StartGame();
				} else {
					StartCoroutine(PollForMatchUpdate());
				}
			} else {
				HandleNonSuccessResponse(response, "Couldn't connect to server.", delegate() {
					FetchMatchData();
				});
			}
		});
	}

	private void StartGame()
	{
		match.shouldShowCountdown = true;
		GameController.Instance.ShowGame(match);
		// The match moves from pending to current in LocalUser, so SetupBlitzMatch will not resume
		// polling it.
		LocalUser.Instance.BlitzMatchID = match.uuid;
		LocalUser.Instance.BlitzPendingMatchID = null;

		AppController.Instance.videoRewardsManager.UseReward();

		AnalyticsManager.Instance.TrackMatchEvent(AnalyticsKey.StartMatch, match, AnalyticsKey.MatchDetailRandom);
	}

	private IEnumerator PollForMatchUpdate()
	{
		bool exitPolling = false;
		DateTime previousUpdateDate;
		// The baseline is taken once; if no update date exists, any update date that appears
		// counts.
		previousUpdateDate = match.updatedDate != null ? (DateTime) match.updatedDate : DateTime.MinValue;
		while (!exitPolling) 
		{
			match.FetchLastUpdate(delegate(ModelResponse response) {
				if (exitPolling) {
					return;
				}
				if (!this.Enabled) {
					exitPolling = true;
					return;
				}

				if (response.IsSuccess) {
					if (match.status == MultiplayerMatch.Status.TimeExpired) {
						MatchTimedOut(match.isLocalParticipantsTurn);
						exitPolling = true;
					} else if (match.updatedDate != null && (DateTime) match.updatedDate > previousUpdateDate) {
						exitPolling = true;
						FetchMatchData();
					}
				} else if (HandleBlitzResponseError(response)) {
					exitPolling = true;
				}
			});
			
			yield return new WaitForSeconds(RemoteConfigService.Instance.Config.BlitzMatchmakingPollingFrequency);
		}
	}

	private void HandleNonSuccessResponse(ModelResponse response, string message, Action retry)
	{
		// A timeout always gets a retry alert. Other errors first go to the known Blitz error
		// check, and only errors it doesn't recognise get the generic Failed alert.
		if (response.IsTimeout) {
			ShowNonSuccessAlert("Timed Out", message, retry);
		} else if (!HandleBlitzResponseError(response)) {
			ShowNonSuccessAlert("Failed", message, retry);
		}
	}

	private bool HandleBlitzResponseError(ModelResponse response)
	{
		// A disabled view counts as handled, so callers stop polling and show nothing.
		if (!this.Enabled) { 
			return true;
		}

		// Each of the four known responses shows its own alert and returns true; any other
		// response returns false, which leaves the caller to show a generic alert.
		BlitzMultiplayerMatchResponse blitzResponse = response as BlitzMultiplayerMatchResponse;
		if (blitzResponse == BlitzMultiplayerMatchResponse.MatchDoesntExist) {
			Alert.Instance.Show("Oops!", "Match no longer available.", delegate(int buttonIndex) {
				GoBackToMatchSetupView();
			}, false);
			return true;
		} else if (blitzResponse == BlitzMultiplayerMatchResponse.OpponentCannotBeChallenged) {
			string message = "They're in a Blitz match. Try again soon.";
			Alert.Instance.Show("Not Now!", message, delegate(int buttonIndex) {
				GoBackToMatchSetupView();
			}, false);
			return true;
		} else if (blitzResponse == BlitzMultiplayerMatchResponse.PlayerCannotChallenge) {
			Alert.Instance.Show("Oops!", "You can't challenge anyone because you have a pending blitz challenge!", delegate(int buttonIndex) {
				// This case leaves for the game list instead of the setup view.
				RootView.Instance.GoToGameListView(false);
			}, false);
			return true;
		} else if (blitzResponse == BlitzMultiplayerMatchResponse.VersionNotSupported) {
			Alert.Instance.Show("Oops!", "They can't accept challenges right now. Please try again later.", delegate(int buttonIndex) {
				GoBackToMatchSetupView();
			}, false);
			return true;
		}
		return false;
	}

	private void ShowNonSuccessAlert(string title, string message, Action retry) 
	{
		// Index 0 is Back and index 1 is Retry; retry runs after half a second, and a null retry
		// does nothing.
		Alert.Instance.Show(title, message, "Back", "Retry", delegate(int buttonIndex) {
			if (buttonIndex == 0) {
				GoBackToMatchSetupView();
			} else {
				DelayedLambda(0.5f, delegate {
					if (retry != null) {
						retry();
					}
				});
			}
		}, false);
	}
	
	private void MatchTimedOut(bool userTimedOut) {		
		// When the local user let the match expire, Challenge (index 0) creates a new match and OK
		// (index 1) goes back; when the opponent did, the only option is back.
		if (userTimedOut) {
			Alert.Instance.Show("Match expired!", "Try again?", "Challenge", "OK", delegate(int buttonIndex) {
				if (buttonIndex == 1) {
					GoBackToMatchSetupView();
				} else {
					CreateMatch();
				}
			}, false);
		} else {
			Alert.Instance.Show("Match Expired!", "They let the match expire!", delegate(int buttonIndex) {
				GoBackToMatchSetupView();
			}, false);

		}
	}
	
	private void ConfirmCancelFindingMatch(Button button)
	{
		if (_isCancelingMatch) {
			return;
		}

		if (_matchingStatus == MatchingStatus.Joined) {
			// The empty callback just closes the alert; nothing changes.
			Alert.Instance.Show("Match Starting!", "It can't be canceled.", delegate(int buttonIndex) {
			}, false);
		} else {
			Alert.Instance.Show("Cancel Challenge?", "Are you sure?", "No", "Yes", delegate(int buttonIndex) {
				if (buttonIndex == 1) {
					_isCancelingMatch = true;
					// The screen goes back whether the cancel request succeeds or fails.
					match.CancelPending(delegate(ModelResponse response) {
						GoBackToMatchSetupView();
					});
				}
			}, false);
		}
	}
	
	private void GoBackToMatchSetupView()
	{
		ResetForGoingBack();
		
		ViewController previousView = GetPreviousView();
		// When a PrepareVideoAdViewController sits directly before this screen, Back(2) skips it
		// as well, so the user lands on the setup view.
		if (previousView != null && previousView.GetType() == typeof(PrepareVideoAdViewController)) {
			Back(2);
		} else {
			Back();
		}
	}

	private void ResetForGoingBack()
	{
		_hasConfirmedBack = true;
		// Clearing both IDs keeps a later visit from resuming this match.
		match.uuid = string.Empty;
		LocalUser.Instance.BlitzPendingMatchID = null;
	}

	private void ChangeCancelButtonState()
	{
		switch (_matchingStatus)
		{
		case MatchingStatus.Joined:
			cancelFindMatchButton.State = Button.StateType.Disabled;
			break;
		default:
			cancelFindMatchButton.State = Button.StateType.Normal;
			break;
		}
	}

	private void UpdateIsOpponentOnline() {
		if (match == null) {
			return;
		}

		if (match.Opponent == null) {
			return;
		}
		
		// Any status other than Offline counts as online.
		IsOpponentOnline = match.Opponent.onlineStatus == User.OnlineStatus.Offline ? false : true;
	}
}
