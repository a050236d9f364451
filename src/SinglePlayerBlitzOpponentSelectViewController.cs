/*
 * Opponent selection for single-player blitz with an extra button that offers an account.
 * ButtonSetup and ButtonCleanUp add and remove its handler in mirrored order around the base
 * calls. The prompt's Signup or Login answer logs analytics and pushes the matching screen; any
 * other answer does nothing.
 */
using UnityEngine;

public class SinglePlayerBlitzOpponentSelectViewController : OpponentSelectViewController 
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
		// The handler is removed before the base cleanup, mirroring setup, so repeated setups do
		// not stack handlers.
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
