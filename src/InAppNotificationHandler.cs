/*
 * Reacts to push notifications that arrive while the app is running. Marketing pushes and
 * unregistered users are ignored. Challenges go through the base class dispatch. Chat pushes for
 * the open match bump its chat badge and show a toast. Other match pushes show a toast and refresh
 * the game list, unless the player is in that match. The game list refresh is throttled through a
 * static timestamp shared by all instances.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class InAppNotificationHandler : NotificationHandlerBase
{
	private static int _maxGameListRefreshSeconds = 3;
	/// <summary>
	/// Starts at DateTime.MinValue, so the first refresh always passes the throttle; it is updated
	/// only when a fetch actually runs.
	/// </summary>
	private static DateTime _lastGameListRefreshTime;

	public InAppNotificationHandler ()
	{
	}

	public void HandleNotification(Dictionary<string, object> notification)
	{
		ExtractPushNotification(notification);

		if (_pushNotification.IsMarketingPush) {
			return;
		}

		if (!Session.Instance.IsRegisteredUser) {
			return;
		}

		if (_pushNotification.HasMatchID) {
			HandlePushEvent();
		}
	}

	private void HandlePushEvent()
	{
		if (_pushNotification.IsChallenge) {
			HandleChallenge();
		}
		else if (_pushNotification.type == PushNotification.Type.Chat) {
			HandleChatNotificationBadge();
		}
		else if (_pushNotification.IsMatchPush) {
			if (IsInThisMatchesGame()) {
				return;
			}
			HandleMatchPushEvent();
		}
	}

	/// <summary>
	/// A casual challenge is treated like a match push: a toast plus a throttled game list refresh.
	/// </summary>
	protected override void HandleCasualChallenge()
	{
		HandleMatchPushEvent();
	}

	private void HandleChatNotificationBadge()
	{
		if (IsInThisMatchesGame()) {
			FigureOutCurrentMatchChatBadge();
			HandleInGameToastMessage();

		}
	}

	private void FigureOutCurrentMatchChatBadge()
	{
		MultiplayerMatch match = GameController.Instance.Match as MultiplayerMatch;
		if (match == null) {
			return;
		}

		// Adds one to the badge number currently shown in the game view.
		int newUnreadChatBadgeCount =
			GameController.Instance.gameView.navBarChatBadge.Number + 1;
		SetNewChatBadgeWithNewBadgeCount(newUnreadChatBadgeCount);

	}

	private void SetNewChatBadgeWithNewBadgeCount(int newUnreadChatBadgeCount)
	{
		GameController.Instance.gameView.SetChatBadgeCount(newUnreadChatBadgeCount);
	}

	private void HandleMatchPushEvent()
	{
		HandleInGameToastMessage();
		HandleRefreshGameList();
	}

	private void HandleInGameToastMessage() {
		Toast.Instance.Show(_pushNotification.message);
	}

	private void HandleRefreshGameList()
	{
		if (ShouldRefreshGameList()) {
			GameListViewController viewController =
				RootView.Instance.AppNavController.CurrentViewController as GameListViewController;
			if (viewController != null) {
				viewController.FetchMatches();
				_lastGameListRefreshTime = DateTime.UtcNow;
			}
		}
	}

	private bool ShouldRefreshGameList()
	{
		if (RootView.Instance.isInGame) {
			return false;
		}

		return IsPastGameListRereshTime();
	}

	private bool IsPastGameListRereshTime()
	{
		if ((DateTime.UtcNow - _lastGameListRefreshTime).TotalSeconds > _maxGameListRefreshSeconds) {
			return true;
		}
		return false;
	}
}
