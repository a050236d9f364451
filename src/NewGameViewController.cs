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
	private float _playComputerSinglePlayerY;
	private float _playComputerMultiplayerY;
	private bool _areInitialValuesSet;
	
		
	/// <summary>
	/// Handlers are added once here, so they are never subscribed twice however often the view
	/// reappears.
	/// </summary>
	public void Start()
	{
		PlayFacebookFriendButton.OnButtonClick += PlayFacebookFriend;
		SearchPlayerButton.OnButtonClick += SearchPlayer;
		PlayRandomButton.OnButtonClick += PlayRandom;
		PlayComputerButton.OnButtonClick += PlayComputer;
		PlayPreviousOpponentButton.OnButtonClick += PlayPreviousOpponent;
		EnableMultiplayerButton.OnButtonClick += EnableMultiplayer;
	}
	
	public override void ViewWillAppear ()
	{
		base.ViewWillAppear ();
		// Positions are captured and the layout applied 0.1 s after appearing, not straight away.
		DelayedLambda(0.1f, () => {
			SetInitialValues();
			LayoutForLoginStatus(null);
		});
	}
	
	private void SetInitialValues ()
	{
		// Both Y values are captured once, before any layout has moved the computer button, so
		// later layouts always work from the original slots.
		if (!_areInitialValuesSet) {
			_areInitialValuesSet = true;
			// In single-player mode the computer button takes the top slot, where the Facebook
			// friend button normally sits.
			_playComputerSinglePlayerY = PlayFacebookFriendButton.CachedTransform.localPosition.y;
			_playComputerMultiplayerY = PlayComputerButton.CachedTransform.localPosition.y;
		}
	}
	
	public void PlayFacebookFriend(Button button)
	{
		if (Session.Instance.IsLoggedIntoFacebook) {
			Push(RootView.Instance.AppNavController.FacebookFriendsViewController);
		} else {
			// When not yet connected, a tap only connects and re-lays out the screen; a second tap
			// is needed to open the friends list.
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
		// The match kind is set before pushing, so the shared setup screen always has a match in
		// place, random or AI.
		AppController.Instance.matchToStart = new MultiplayerMatch();
		Push(RootView.Instance.AppNavController.GameSetupViewController);
	}
	
	public void PlayComputer(Button button)
	{
		AppController.Instance.matchToStart = new AIMatch();
		Push(RootView.Instance.AppNavController.GameSetupViewController);
	}

	public void PlayPreviousOpponent(Button button)
	{
		// The static flag is cleared on every visit, so opening from here always shows the picking
		// mode.
		PreviousOpponentsViewController.IsInStatsMode = false;
		Push(RootView.Instance.AppNavController.PreviousOpponentsViewController);
	}
	
	public void EnableMultiplayer(Button button)
	{
		// This resets the navigation stack to the welcome screen rather than pushing onto it.
		NavigationController.ResetTo(RootView.Instance.AppNavController.WelcomeViewController, false);
	}
		
	/// <summary>
	/// Keyed on IsMultiplayer, not on the Facebook login. The unused note argument lets this be
	/// called with null.
	/// </summary>
	private void LayoutForLoginStatus(Notification note)
	{
		bool loggedIn = Session.Instance.IsMultiplayer;
		if (loggedIn) {
			PlayFacebookFriendButton.CachedGameObject.SetActive(true);
			SearchPlayerButton.CachedGameObject.SetActive(true);
			PlayRandomButton.CachedGameObject.SetActive(true);
			PlayComputerButton.CachedGameObject.SetActive(true);
			PlayPreviousOpponentButton.CachedGameObject.SetActive(true);
			EnableMultiplayerButton.CachedGameObject.SetActive(false);
			// The computer button moves to its captured slot and takes the matching cell art:
			// middle cell in multiplayer, top cell otherwise.
			PlayComputerButton.CachedTransform.localPosition = new Vector3(PlayComputerButton.CachedTransform.localPosition.x, _playComputerMultiplayerY, PlayComputerButton.CachedTransform.localPosition.z);
			PlayComputerBGNormalSprite.spriteName = "cell-mid-up";
			PlayComputerBGPressedSprite.spriteName = "cell-mid-down";
			PlayComputerButton.State = Button.StateType.Normal;
		} else {
			PlayFacebookFriendButton.CachedGameObject.SetActive(false);
			SearchPlayerButton.CachedGameObject.SetActive(false);
			PlayRandomButton.CachedGameObject.SetActive(false);
			PlayComputerButton.CachedGameObject.SetActive(true);
			PlayPreviousOpponentButton.CachedGameObject.SetActive(false);
			EnableMultiplayerButton.CachedGameObject.SetActive(true);
			PlayComputerButton.CachedTransform.localPosition = new Vector3(PlayComputerButton.CachedTransform.localPosition.x, _playComputerSinglePlayerY, PlayComputerButton.CachedTransform.localPosition.z);
			PlayComputerBGNormalSprite.spriteName = "cell-top-up";
			PlayComputerBGPressedSprite.spriteName = "cell-top-down";
			PlayComputerButton.State = Button.StateType.Normal;
		}
	}
}
