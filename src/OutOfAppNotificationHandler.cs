/*
 * Acts on a push notification the user opened from outside the app, unless a blitz match is
 * active. Marketing pushes open the game list and then a purchase prompt, the app store or a web
 * page. Challenges use the base class dispatch, with casual ones passed to the game list through a
 * static match ID. Match pushes fetch the match and open its game. Anything else just opens the
 * game list.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class OutOfAppNotificationHandler : NotificationHandlerBase
{
	public OutOfAppNotificationHandler ()
	{
	}

	public void HandleNotification(Dictionary<string, object> notification)
	{
		if (LocalUser.Instance.HasActiveBlitzMatch) {
			return;
		}

		ExtractPushNotification(notification);

		if (_pushNotification.IsMarketingPush) {
			HandleMarketingPushEvent();
		}
		else if (_pushNotification.HasMatchID) {
			HandleGamePushEvent();
		}
		else { // Not a marketing push and not a match push - just bring to the game list
			RootView.Instance.GoToGameListView(false);
		}
	}

	private void HandleMarketingPushEvent()
	{
		RootView.Instance.GoToGameListView(false);

		if (_pushNotification.type == PushNotification.Type.BuyPaid) {
			HandleBuyPaidPushEvent();
		}
		else if (_pushNotification.type == PushNotification.Type.Update) {
			HandleUpdatePushEvent();
		}
		else if (_pushNotification.type == PushNotification.Type.OpenURL) {
			HandleOpenURLPushEvent();
		}
	}

	private void HandleBuyPaidPushEvent()
	{
		AdFreeIAPManager.Instance.PromptForPurchaseOrRestoreAdFree();
	}

	private void HandleUpdatePushEvent()
	{
		Application.OpenURL(Global.AppStoreURL);
	}

	private void HandleOpenURLPushEvent()
	{
		if(!string.IsNullOrEmpty(_pushNotification.url)) {
			EtceteraWrapper.ShowWebPage(_pushNotification.url, false, false);
		}
	}

	private void HandleGamePushEvent()
	{
		if (_pushNotification.IsChallenge) {
			HandleChallenge();
		}
		else if (_pushNotification.IsMatchPush) {
			HandleGameMatchPushEvent();
		}
	}

	protected override void HandleCasualChallenge()
	{
		// The match ID is stored on GameListViewController's static field before the list opens.
		GameListViewController.challengeMatchID = _pushNotification.matchID;
		RootView.Instance.GoToGameListView(false);
	}

	private void HandleGameMatchPushEvent()
	{
		MultiplayerMatch match = new CasualMultiplayerMatch();
		match.uuid = _pushNotification.matchID;
		// The callback runs after the fetch. Success needs both a success response and loaded
		// data; otherwise a timed-out or failed notice is shown and the game list opens.
		match.FetchData(
			new Action<ModelResponse>(
				(response) => {
					if (response.IsSuccess && match.data != null) {
						Successometer.Instance.Hide();
						GoToGame(match);
						if (_pushNotification.type == PushNotification.Type.Chat) {
							OpenChatInMatch(match);
						}
					}
					else {
						if (response.IsTimeout) {
							Successometer.Instance.ShowAndHide(2, Successometer.State.TimedOut, "Timed Out");
						} else {
							Successometer.Instance.ShowAndHide(2, Successometer.State.Failure, "Failed");
						}
						RootView.Instance.GoToGameListView(false);
					}
					
				}
			)
		);
	}

	private void GoToGame(MultiplayerMatch match)
	{
		// If not in a game, this opens the game view with this match. If in another match's game,
		// it loads this match into it. If already in this match, nothing changes.
		if (!RootView.Instance.isInGame) {
			GameController.Instance.ShowGame(match);
		}
		else if (!IsInThisMatchesGame()) {
			GameController.Instance.LoadMatch(match);
		}
	}

	private void OpenChatInMatch(MultiplayerMatch match)
	{
		// Chat is shown after a 0.5 delay through a coroutine helper.
		AutoInstantiatingSingleton<CoroutineProxy>.Instance
			.DelayedLambda(
				0.5F,
				delegate() {
					RootView.Instance.ShowChat();
				}
			);
	}
}
