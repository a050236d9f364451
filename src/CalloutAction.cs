/*
 * Carries out a server-configured CalloutAction.Action. The action may open a URL in an in-app
 * page or the system browser, prompt guests to sign up, or show the contact form. It may also
 * offer the ad-free purchase, link Facebook, open the store page, or start a match. DoAction uses
 * url only for the two URL actions.
 */
using System;
using UnityEngine;

/// <summary>
/// Configurable actions for messages and announcements controlled from the Domino Delight Control website.
/// * Message
/// * Minor version upgrades
/// * Feature announcements
/// </summary>
public class CalloutAction
{
	// Available actions.
	public enum Action {
		DoNothing,
		OpenURLInApp,
		OpenURLWithBrowswer,
		SignIn,
		FeedbackEmail,
		RemoveAds,
		ConnectToFacebook,
		/// <summary>
		/// Update is pinned to 9, so StartGame is 10 and the values 7 and 8 have no name; DoAction
		/// ignores those values, as it does DoNothing.
		/// </summary>
		Update = 9,
		StartGame
	};

	public static void DoAction(Action action, string url)
	{
		if (action == Action.OpenURLInApp)
		{
			EtceteraWrapper.ShowWebPage(url, false, false, string.Empty);
		}
		else if (action == Action.OpenURLWithBrowswer)
		{
			Application.OpenURL(url);
		}
		else if (action == Action.SignIn)
		{
			// Users who are not guests are left alone; only guests see the prompt.
			if (!Session.Instance.IsGuest)
			{
				return;
			}

			Alert.Instance.Show("Just a second!",
			                    "That's about how long it takes to make an account. After that the real fun starts.",
			                    "Cancel",
			                    "OK",
			                    delegate(int buttonIndex) {
				// Index 1 resets navigation to the welcome screen; any other index just closes the
				// alert.
				if (buttonIndex == 1)
				{
					RootView.Instance.AppNavController.ResetTo(RootView.Instance.AppNavController.WelcomeViewController, true);
				}
			},
			                    false);
		}
		else if (action == Action.FeedbackEmail)
		{
			EtceteraWrapper.ShowWebPage(Global.ContactFormURL, false, false, "Contact");
		}
		else if (action == Action.RemoveAds)
		{
			if (!Session.Instance.IsAdFree)
			{
				AdFreeIAPManager.Instance.PromptForPurchaseOrRestoreAdFree();
			}
		}
		else if (action == Action.ConnectToFacebook)
		{
			Session.Instance.ConnectToFacebook(delegate {
				// no - op
			});
		}
		else if (action == Action.Update)
		{
			Application.OpenURL(Global.AppStoreURL);
		}
		else if (action == Action.StartGame)
		{
			// Registered users go to multiplayer match selection; everyone else goes to
			// single-player selection.
			if (Session.Instance.IsRegisteredUser)
			{
				RootView.Instance.AppNavController.Push(RootView.Instance.AppNavController.MultiplayerMatchTypeSelectViewController, true);
			}
			else {
				RootView.Instance.AppNavController.Push(RootView.Instance.AppNavController.SinglePlayerMatchTypeSelectViewController, true);
			}
		}
	}
}
