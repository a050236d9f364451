/*
 * Lets the player choose how to find an opponent for the shared match: search for a user or play a
 * random one. Both button handlers are attached on ViewWillAppear and detached on
 * ViewDidDisappear. Each handler pushes the next screen with a setup delegate that passes on the
 * same match.
 */
using UnityEngine;

public class OpponentSelectViewController : ViewController
{
	public Button SearchPlayerButton;
	public Button PlayRandomButton;

	[HideInInspector]
	public MultiplayerMatch match;

	public override void ViewWillAppear()
	{
		base.ViewWillAppear();
		ButtonSetup();
	}

	public override void ViewDidAppear( bool fromBackButton )
	{
		base.ViewDidAppear( fromBackButton );
		// Coming back to this screen clears any opponent chosen on a later screen.
		if( fromBackButton ){
			match.opponentParticipant = new Participant();
		}
	}

	public override void ViewDidDisappear()
	{
		ButtonCleanUp();
		base.ViewDidDisappear();
	}

	protected virtual void ButtonSetup()
	{
		SearchPlayerButton.OnTap += SearchPlayer;
		PlayRandomButton.OnTap += PlayRandom;
	}

	protected virtual void ButtonCleanUp()
	{
		SearchPlayerButton.OnTap -= SearchPlayer;
		PlayRandomButton.OnTap -= PlayRandom;
	}

	public void SearchPlayer( Button button ){
		Push( RootView.Instance.AppNavController.SearchUsersViewController, delegate(ViewController vc) {
			SearchUsersViewController searchVC = vc as SearchUsersViewController;
			if( searchVC != null ){
				match.isRandom = false;
				searchVC.match = match;
			}
		});
	}

	public void PlayRandom( Button button ){
		Push( RootView.Instance.AppNavController.MatchSetupViewController, delegate(ViewController vc) {
			MatchSetupViewController matchSetupVC = vc as MatchSetupViewController;
			if( matchSetupVC != null ){
				// A random game must start with no chosen opponent.
				match.opponentParticipant = new Participant();
				match.isRandom = true;
				matchSetupVC.match = match;
			}
		});
	}
}
