using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shows at most one blitz challenge at a time and remembers every challenge offered, so the same
/// match uuid is never offered twice in a session.
/// </summary>
public class BlitzChallengeAlertHandler {

	BlitzMultiplayerMatch _match;
	List<BlitzMultiplayerMatch> _pastChallenges;

	public BlitzChallengeAlertHandler () {
		_pastChallenges = new List<BlitzMultiplayerMatch> ();
		AdsManager.DidNotFinishWatchingVideoAd += DidNotFinishWatchingVideoAdEventHandler;
	}

	/// <summary>
	/// Challenges are ignored while the local user already has a pending or active blitz match.
	/// </summary>
	public void Create (BlitzMultiplayerMatch match) {
		if (LocalUser.Instance.HasPendingBlitzMatch) {
			return;
		}
		if (LocalUser.Instance.HasActiveBlitzMatch) {
			return;
		}
		if (IsMatchAPastChallenge(match)) {
			return;
		}
		this._match = match;
		// The match is recorded before its status is fetched, so it counts as seen even if the
		// alert never appears.
		_pastChallenges.Add (this._match);
		ShowAlert();
	}

	private bool IsMatchAPastChallenge(BlitzMultiplayerMatch match) {
		for (int i = 0; i < _pastChallenges.Count; i++) {
			if (match.uuid == _pastChallenges[i].uuid) {
				return true;
			}
		}
		return false;
	}

	private void ShowAlert () {
		if (_match == null) {
			return;
		}
		_match.FetchMatchStatus((ModelResponse response) => {
			if (response.IsSuccess) {
				if (_match.status == MultiplayerMatch.Status.Declined) {
					ShowCancelledChallenge();
				} else {
					ShowBlitzChallenge();
				}
			} else {
				// Expired is shown only for MatchDoesntExist; any other failure shows nothing.
				BlitzMultiplayerMatchResponse matchResponse = response as BlitzMultiplayerMatchResponse;
				if (matchResponse == BlitzMultiplayerMatchResponse.MatchDoesntExist) {
					ShowExpiredChallenge();
				}
			}
		});
		
	}

	private void ShowCancelledChallenge () {
		string title = "Challenge Cancelled";
		// {0} is filled with the opponent's short name, or with "Your opponent" when no name is
		// available.
		string message = "{0} cancelled the blitz challenge!";
		ShowNonExistentChallengeAlert(title, message);
	}

	private void ShowExpiredChallenge () {
		string title = "Challenge Expired";
		string message = "The blitz challenge has expired!";
		ShowNonExistentChallengeAlert(title, message);
	}

	private void ShowNonExistentChallengeAlert(string title, string message) {
		if (_match.Opponent != null && ! string.IsNullOrEmpty(_match.Opponent.ShortDisplayName)) {
			message = string.Format(message, _match.Opponent.ShortDisplayName);
			// The Challenge button (index 1) starts a new blitz against the same stored match
			// object.
			Alert.Instance.Show(title, message, "Ok", "Challenge", (buttonIndex) => {
				if (buttonIndex == 1) {
					GoToBlitzOrShowAd();
				}
			});


		} else {
			message = string.Format(message, "Your opponent");
			Alert.Instance.Show(title, message, "Ok", (buttonIndex) => {
			});
		}
	}

	private void ShowBlitzChallenge () {
		string title = "Blitz Challenge!";
		string message = "You've been challenged";
		if (_match.Opponent == null) {
			Alert.Instance.Show (title, message, "Decline", "Accept", (buttonIndex) => {
				if (buttonIndex == 1) {
					// The pending ID is saved before navigating, so a restart can reopen the
					// matching view through LoadSavedPendingBlitzMatch.
					LocalUser.Instance.BlitzPendingMatchID = _match.uuid;
					GoToBlitzOrShowAd();
				} else {
					DeclineMatch();
				}
			});
		} else {
			message = string.Format("vs. {0}\n{1}", _match.Opponent.LongDisplayName, _match.MatchType);
			Alert.Instance.Show (title, message, "Decline", "Accept", "Decline and Mute Player", (buttonIndex) => {
				if (buttonIndex == 1) {
					LocalUser.Instance.BlitzPendingMatchID = _match.uuid;
					GoToBlitzOrShowAd();
				} else if (buttonIndex == 2) {  
 					// The delay lets the first alert dismiss before the confirmation is shown.
 					CoroutineProxy.Instance.DelayedLambda(0.25f, () => {
						ShowDeclineAndMuteAlert();
					});
				} else {
					DeclineMatch();
				}
			});
		}
	}

	private void ShowDeclineAndMuteAlert () {
		Alert.Instance.Show("Are you sure?", "We will hide their name, disable chat, and block future challenges between you.", "Cancel", "Mute!", (buttonIndex) => {
			// Cancel goes back to the original challenge alert.
			if (buttonIndex == 0) {
				CoroutineProxy.Instance.DelayedLambda(0.25f, () => {
					ShowBlitzChallenge();
				});
			} else {
				_match.Opponent.Block((ModelResponse response) => { });
				DeclineMatch();
			}
		});
	}

	private void GoToBlitzOrShowAd () {
		// Ad-free users and users who have already earned a video reward skip the ad.
		if (Session.Instance.IsAdFree || AppController.Instance.videoRewardsManager.HasEarnedReward) {
			GoToBlitzMatchingView();
		} else {
			GoToPrepareVideoAdView();
		}
	}

	private void GoToBlitzMatchingView () {
		if (RootView.Instance.isInGame) {
			GoToBlitzMatchingViewFromGame();
		} else {
			GoToBlitzMatchingViewFromApp();
		}
	}
		

	private void GoToBlitzMatchingViewFromGame () {
		List<ViewController> viewControllerFlow = GetViewControllerFlow(RootView.Instance.AppNavController.BlitzMatchingViewController);
	

		RootView.Instance.ExitGameView(viewControllerFlow, delegate(ViewController vc) {
			BlitzMatchingViewController controller = vc as BlitzMatchingViewController;
			if (controller != null) {
				controller.match = _match;
			}
		});	 
	}

	private void GoToBlitzMatchingViewFromApp () {
		List<ViewController> viewControllerFlow = GetViewControllerFlow(RootView.Instance.AppNavController.BlitzMatchingViewController);
		RootView.Instance.AppNavController.ResetTo(viewControllerFlow, true, ViewController.TransitionStyle.SlideFromRight, delegate(ViewController vc) {
			BlitzMatchingViewController controller = vc as BlitzMatchingViewController;
			if (controller != null) {
				controller.match = _match;
			}
		});
	}

	private void GoToPrepareVideoAdView () {
		if (RootView.Instance.isInGame) {
			GoToPrepareVideoAdViewFromGame();
		} else {
			GoToPrepareVideoAdViewFromApp();
		}
	}

	private void GoToPrepareVideoAdViewFromGame () {
		List<ViewController> viewControllerFlow = GetViewControllerFlow(RootView.Instance.AppNavController.PrepareVideoAdViewController);
		RootView.Instance.ExitGameView(viewControllerFlow, delegate(ViewController vc) {
			PrepareVideoAdViewController controller = vc as PrepareVideoAdViewController;
			if (controller != null) {
				controller.match = _match;
			}
		});	 
	}

	private void GoToPrepareVideoAdViewFromApp () {
		List<ViewController> viewControllerFlow = GetViewControllerFlow(RootView.Instance.AppNavController.PrepareVideoAdViewController);
		RootView.Instance.AppNavController.ResetTo(viewControllerFlow, true, ViewController.TransitionStyle.SlideFromRight, delegate(ViewController vc) {
			PrepareVideoAdViewController controller = vc as PrepareVideoAdViewController;
			if (controller != null) {
				controller.match = _match;
			}
		});	 
	}


	private List<ViewController> GetViewControllerFlow (ViewController lastVC) {
		return new List<ViewController>() { RootView.Instance.AppNavController.GameListViewController, RootView.Instance.AppNavController.MultiplayerMatchTypeSelectViewController, lastVC };
	}


	/// <summary>
	/// isPurchasing true shows the challenge again. Otherwise, when the user was the one
	/// challenged, an unfinished video counts as declining.
	/// </summary>
	private void DidNotFinishWatchingVideoAdEventHandler(bool isPurchasing) {
		if (isPurchasing) {
			ShowAlert ();
		} else if (_match != null && ! _match.IsLocalUserChallenger) {
			DeclineMatch();
		}
	}

	/// <summary>
	/// The decline request is sent without waiting for its response; local state is cleared
	/// straight away.
	/// </summary>
	private void DeclineMatch () {
		_match.DeclineMatch((ModelResponse response) => { });
		this._match = null;
		LocalUser.Instance.BlitzPendingMatchID = null;
	}

}
