/*
 * Runs the new-game menu. Start wires each button's tap to a handler, and most handlers push a
 * screen held by the app navigation controller, some of them configuring it as it is pushed. When
 * the view appears, layout runs 0.1 seconds later: two reference Y positions are captured once,
 * then the menu is arranged for whether the session has a registered user. Registered users see
 * every play option. Other users see only Play Computer and the button that resets navigation to
 * the welcome screen, with Play Computer moved into the Facebook button's slot and given top-cell
 * sprites.
 */
using UnityEngine;

public class NewGameViewController : ViewController 
{
	public Button PlayFacebookFriendButton;
	public Button SearchPlayerButton;
	public Button PlayRandomButton;
	public Button PlayComputerButton;
	public Button PlayPreviousOpponentButton;
	public Button EnableMultiplayerButton;
	public tk2dBaseSprite PlayComputerBGNormalSprite;
	public tk2dBaseSprite PlayComputerBGPressedSprite;
	/// <summary>
	/// Y that Play Computer takes when it is the only play option; it is copied from the Facebook
	/// friend button.
	/// </summary>
	private float _playComputerSinglePlayerY;
	/// <summary>
	/// Y of Play Computer as placed in the scene, used when all options show.
	/// </summary>
	private float _playComputerMultiplayerY;
	private bool _areInitialValuesSet;
	
		
	public void Start()
	{
		PlayFacebookFriendButton.OnTap += PlayFacebookFriend;
		SearchPlayerButton.OnTap += SearchPlayer;
		PlayRandomButton.OnTap += PlayRandom;
		PlayComputerButton.OnTap += PlayComputer;
		PlayPreviousOpponentButton.OnTap += PlayPreviousOpponent;
		EnableMultiplayerButton.OnTap += EnableMultiplayer;
	}
	
	public override void ViewWillAppear ()
	{
		base.ViewWillAppear ();
		// Layout is deferred rather than run inside ViewWillAppear; the captured positions are
		// read only at that later moment.
		DelayedLambda(0.1f, () => {
			SetInitialValues();
			LayoutForLoginStatus(null);
		});
	}
	
	private void SetInitialValues ()
	{
		// The positions are read once, before any layout has moved Play Computer. A later read
		// would record the moved position and lose the original slot.
		if (!_areInitialValuesSet) {
			_areInitialValuesSet = true;
			_playComputerSinglePlayerY = PlayFacebookFriendButton.CachedTransform.localPosition.y;
			_playComputerMultiplayerY = PlayComputerButton.CachedTransform.localPosition.y;
		}
	}
	
	public void PlayFacebookFriend(Button button)
	{
		if (Session.Instance.IsFacebookAuthed) {
			Push(RootView.Instance.AppNavController.FacebookFriendsViewController);
		} else {
			// After the Facebook connection completes, the menu is laid out again, since its
			// buttons may now change.
			Session.Instance.ConnectToFacebook(() => {
				LayoutForLoginStatus(null);
			});
		}
	}

	public void SearchPlayer(Button button)
	{
		Push(RootView.Instance.AppNavController.SearchUsersViewController);
	}

	public void PlayRandom(Button button)
	{
		// The match kind is handed to the shared setup screen as it is pushed, so it always has a
		// match in place, random or AI.
		Push(RootView.Instance.AppNavController.MatchSetupViewController, vc => ((MatchSetupViewController)vc).match = new CasualMultiplayerMatch { isRandom = true });
	}
	
	public void PlayComputer(Button button)
	{
		Push(RootView.Instance.AppNavController.MatchSetupViewController, vc => ((MatchSetupViewController)vc).match = new AIMatch());
	}

	public void PlayPreviousOpponent(Button button)
	{
		// The view mode is set on every visit, so opening from here always shows the picking mode.
		Push(RootView.Instance.AppNavController.PreviousOpponentsViewController, vc => ((PreviousOpponentsViewController)vc).viewMode = PreviousOpponentsViewController.ViewMode.Challenge);
	}
	
	public void EnableMultiplayer(Button button)
	{
		// Replaces the navigation stack with the welcome screen instead of pushing onto it.
		NavigationController.ResetTo(RootView.Instance.AppNavController.WelcomeViewController, false);
	}
		
	/// <summary>
	/// Keyed on IsRegisteredUser, not on the Facebook login. The unused note argument lets this be
	/// called with null.
	/// </summary>
	private void LayoutForLoginStatus(Notification note)
	{
		bool loggedIn = Session.Instance.IsRegisteredUser;
		if (loggedIn) {
			PlayFacebookFriendButton.CachedGameObject.SetActive(true);
			SearchPlayerButton.CachedGameObject.SetActive(true);
			PlayRandomButton.CachedGameObject.SetActive(true);
			PlayComputerButton.CachedGameObject.SetActive(true);
			PlayPreviousOpponentButton.CachedGameObject.SetActive(true);
			EnableMultiplayerButton.CachedGameObject.SetActive(false);
			// Restores Play Computer to its scene position, keeping its x and z.
			PlayComputerButton.CachedTransform.localPosition = new Vector3(PlayComputerButton.CachedTransform.localPosition.x, _playComputerMultiplayerY, PlayComputerButton.CachedTransform.localPosition.z);
			PlayComputerBGNormalSprite.spriteName = "cell-mid-up";
			PlayComputerBGPressedSprite.spriteName = "cell-mid-down";
			// Both branches swap the background sprites and then set the button back to Normal.
			PlayComputerButton.State = Button.StateType.Normal;
		} else {
			PlayFacebookFriendButton.CachedGameObject.SetActive(false);
			SearchPlayerButton.CachedGameObject.SetActive(false);
			PlayRandomButton.CachedGameObject.SetActive(false);
			PlayComputerButton.CachedGameObject.SetActive(true);
			PlayPreviousOpponentButton.CachedGameObject.SetActive(false);
			// Without a registered user, only Play Computer and this button remain visible.
			EnableMultiplayerButton.CachedGameObject.SetActive(true);
			PlayComputerButton.CachedTransform.localPosition = new Vector3(PlayComputerButton.CachedTransform.localPosition.x, _playComputerSinglePlayerY, PlayComputerButton.CachedTransform.localPosition.z);
			// In this layout Play Computer is the first cell, so it takes the top-cell sprites
			// instead of the middle ones.
			PlayComputerBGNormalSprite.spriteName = "cell-top-up";
			PlayComputerBGPressedSprite.spriteName = "cell-top-down";
			PlayComputerButton.State = Button.StateType.Normal;
		}
	}
}
