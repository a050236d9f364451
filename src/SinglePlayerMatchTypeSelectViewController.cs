/*
 * Match-type selection for single-player with an extra button that offers an account. ButtonSetup
 * and ButtonCleanUp add and remove its handler symmetrically around the base calls. The prompt's
 * Signup or Login answer logs analytics and pushes the matching screen; any other answer does
 * nothing.
 */
using UnityEngine;

public class SinglePlayerMatchTypeSelectViewController : MatchTypeSelectViewController 
{
	public Button enableMultiplayerButton;

	#region Lifecycle
	protected override void ButtonSetup()
	{
		base.ButtonSetup();

		enableMultiplayerButton.OnTap += EnableMultiplayer;
	}
	
	protected override void ButtonCleanUp()
	{
		// Removal mirrors the subscription in ButtonSetup, so repeated setup and cleanup cycles
		// leave exactly one handler.
		enableMultiplayerButton.OnTap -= EnableMultiplayer;

		base.ButtonCleanUp();
	}
	#endregion

	#region UI Handlers
	private void EnableMultiplayer(Button button)
	{	
		RootView.Instance.ShowAccountValuePrompt(response =>
		{ 
			if (response == AccountValuePrompt.ResponseAction.Signup)
			{
				AnalyticsManager.Instance.TrackEvent(AnalyticsKey.MatchSelectSignUp);
				Push(RootView.Instance.AppNavController.SignUpViewController);
			}
			else if (response == AccountValuePrompt.ResponseAction.Login)
			{
				AnalyticsManager.Instance.TrackEvent(AnalyticsKey.MatchSelectLogin);
				Push(RootView.Instance.AppNavController.LoginViewController);
			}
		});
	}
	#endregion
}
