/*
 * Serves as the shared base for the notification handlers. Subclasses parse the incoming
 * dictionary into _pushNotification first, and the helpers here then read it. HandleChallenge
 * sends casual challenges to the overridable HandleCasualChallenge and blitz challenges to an
 * alert. The alert is shown unless a blitz game or the blitz matching screen is already open.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class NotificationHandlerBase
{
	protected PushNotification _pushNotification;

	protected NotificationHandlerBase ()
	{
	}

	protected bool IsInThisMatchesGame()
	{
		if (!RootView.Instance.isInGame) {
			return false;
		}

		MultiplayerMatch match = GameController.Instance.Match as MultiplayerMatch;
		if (match == null) {
			return false;
		}

		return match.uuid == _pushNotification.matchID;
	}

	protected void ExtractPushNotification(Dictionary<string, object> dict)
	{
		_pushNotification = new PushNotification(dict);
	}

	protected void HandleChallenge()
	{
		if (_pushNotification.type == PushNotification.Type.CasualChallenge) {
			HandleCasualChallenge();
		}
		else if (_pushNotification.type == PushNotification.Type.BlitzChallenge) {
			HandleBlitzChallenge();
		}
	}

	protected virtual void HandleCasualChallenge()
	{
	}

	private void HandleBlitzChallenge()
	{
		if (!IsInBlitzGame()) {
			return;
		}

		if (RootView.Instance.AppNavController.CurrentViewController == null) {
			RootView.Instance.GoToGameListView(false);
		}

		BlitzMultiplayerMatch match = new BlitzMultiplayerMatch();
		match.uuid = _pushNotification.matchID;
		AppController.Instance.blitzChallengeAlertHandler.Create(match);
	}

	private bool IsInBlitzGame()
	{
		// Returns false, which blocks the alert, when a blitz game is on screen or the blitz
		// matching view is current; otherwise it returns true.
		if (RootView.Instance.isInGame && GameController.Instance.IsBlitz) {
			return false;
		}

		if (RootView.Instance.AppNavController.CurrentViewController is BlitzMatchingViewController) {
			return false;
		}

		return true;
	}
}
