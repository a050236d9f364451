/*
 * Web username creation. Start always requests a suggested username. After a username is created,
 * the loader is hidden, the account value prompt is switched off, and a tutorial match starts 0.6
 * seconds later.
 */
using UnityEngine;

public class WebCreateUsernameViewController : CreateUsernameViewController 
{
	#region CreateUsernameViewController Overrides
	public override void Start()
	{
		base.Start();

		GetSuggestedUsernameFromServer();
	}

	public override void CreateUsernameCompletion()
	{
		Successometer.Instance.Hide();

		// only show once when you create username
		LocalUser.Instance.ShouldShowAccountValuePrompt
		= false;

		TutorialMatch match = new TutorialMatch();

		DelayedLambda(0.6f, () => {
			GameController.Instance.ShowGame(match);
		});
	}
	#endregion
}
