/*
 * Coordinates the app's top-level screen. It slides the main view sideways to reveal a burger
 * menu, slides a game menu in from the right edge, and swaps between the navigation stack and the
 * in-game view with tweens. Awake sets the static Instance and OnDestroy clears it, while Start
 * subscribes to ad, keyboard and, on web, resize events. Flags such as _isTransitioning and
 * _isAnimatingGameMenu serialize the animations, so a request made during a tween is dropped.
 * Escape is polled each frame and routed to ads, menus, game exit, a quit prompt or back
 * navigation. Chat opens a web page after fetching a token for the current multiplayer match.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/* Root View is now the parent class that holds the AppNavController & Now GameViewController */

public class RootView : BehaviourBase
{
	/// <summary>
	/// Null before this object wakes and again after it is destroyed.
	/// </summary>
	public static RootView Instance;
	
	public     ViewFrame         houseAdsViewFrame;
	public     ViewFrame         bannerBackground;
	

	public     AppNavController  AppNavController;
	public     MainView          MainView;
	public     GameObject        ModalsView;
	
	public     BurgerMenu        BurgerMenuMobile;
	public     BurgerMenu        BurgerMenuWeb;
	public     GameMenu          GameMenuMobile;
	public     GameMenu          GameMenuWeb;
	public     GameViewController GameViewController;
	
	public     GameObject        adsColliderBlocker;
	public     GameObject        globalColliderBlocker;
	public 	   GameObject 		 clickToResumeModal;


	/// <summary>
	/// True from the will-show event until the finished event; while it is set, the back key does
	/// nothing.
	/// </summary>
	private bool          _isShowingInterstitialAd = false;

	public event Action WillShowBurgerMenu;
	public event Action DidShowBurgerMenu;

	/// <summary>
	/// Becomes true when the enter-game tween completes and false when the exit tween completes;
	/// back-key handling uses it to decide whether to exit the game.
	/// </summary>
	[HideInInspector]
	public bool           isInGame = false;	
	

	private ViewFrame     _viewFrame;
	/// <summary>
	/// Shared by the burger-menu slide and the game enter and exit slides, so only one of them runs
	/// at a time; it is cleared only in tween completion callbacks.
	/// </summary>
	private bool          _isTransitioning = false;
	/// <summary>
	/// Stops the quit alert from stacking; it is reset only when the user declines.
	/// </summary>
	private bool          _isInQuitAppAlertView = false;

	private bool          _isBurgerMenuVisible = false; 
	private bool          _isGameMenuVisible = false;
	/// <summary>
	/// Kept apart from _isTransitioning, so the game menu checks only its own tween; leaving the
	/// game waits for this flag to clear.
	/// </summary>
	private bool          _isAnimatingGameMenu = false;

	/// <summary>
	/// While true, ShowChat refuses to open chat again; CloseChat clears it, and so does the resume
	/// handler half a second after unpausing.
	/// </summary>
	public bool           IsChatOpen = false;
	private bool          _isFetchingChat = false;

	/// <summary>
	/// Makes the game-menu warm-up run only on the first entry into the game.
	/// </summary>
	private bool		_hasShownGame = false;

	/// <summary>
	/// Both menu properties pick the web or mobile instance by platform, so only the matching
	/// instance is shown, animated or hidden.
	/// </summary>
	public BurgerMenu BurgerMenu { get { return Global.Platform == Platform.Web ? BurgerMenuWeb : BurgerMenuMobile; } }
	public GameMenu GameMenu { get { return Global.Platform == Platform.Web ? GameMenuWeb : GameMenuMobile; } }	
	
	#region view frame
	
	public Vector2 ViewFrameSize  { get { return _viewFrame.Size;   } set { _viewFrame.Size = value;  } }
	public Vector2 ViewFrameOffset{ get { return _viewFrame.Offset; } set { _viewFrame.Offset = value;} }
	
	#endregion

    #region Unity methods
    /// <summary>
    /// Sets the singleton and view frame, then SetupScene fixes which child views start active.
    /// </summary>
    public void Awake()
	{
        Instance = this;
        _viewFrame = GetComponent<ViewFrame>();
		SetupScene();
	}
	
	public void OnDestroy()
	{		
		Instance = null;
	}


	public void Start()
	{
		// This collider is enabled only while the burger or game menu is open.
		MainView.CachedCollider.enabled = false;

		// Both frames take the screen size here, but later web resizes update only the main frame
		// through HandleScreenResize.
		_viewFrame.Size = ScreenManager.instance.screenSize;
		houseAdsViewFrame.Size = ScreenManager.instance.screenSize;

		AdsManager.Instance.IsBannerAdShowingChanged += BannerAdShowingChanged;
		AdsManager.Instance.WillShowInterstitialAdWithOrWithoutAdBlocker += WillShowInterstitialAdWithOrWithoutAdBlockerEventHandler;
		AdsManager.Instance.FinishedShowingInterstitialAd += FinishedShowingInterstitialAdEventHandler;

		TextInput.KeyboardWillOpen  	+= KeyboardWillOpen;
		TextInput.KeyboardDidClose  	+= KeyboardDidClose;

		if (Global.Platform == Platform.Web)
			ScreenManager.instance.DidResize += HandleScreenResize;
	}

	public void Update()
	{
		HandleAndroidBackButton();

	}

	/// <summary>
	/// On web, the resume modal mirrors the pause state. When resuming with chat open,
	/// CancelWebChatToken runs after 0.5 s and IsChatOpen is cleared, so ShowChat can open chat
	/// again.
	/// </summary>
	public void OnApplicationPause(bool paused)
	{
		if(Global.Platform == Platform.Web && clickToResumeModal != null)
			clickToResumeModal.SetActive(paused);

		if(!paused && IsChatOpen){
			DelayedLambda(0.5f, ()=>
            {
				CancelWebChatToken();
				IsChatOpen = false;
			});
		}
	}
	#endregion
	
	private void HandleScreenResize()
	{
		_viewFrame.Size = ScreenManager.instance.screenSize;
	}
	
	private void HandleAndroidBackButton()
	{
		// Escape also serves as the Android back key. Nothing happens while the status indicator
		// or an alert is visible. A full-screen house ad is dismissed first, and during an
		// interstitial the key is ignored.
		if(Input.GetKeyDown(KeyCode.Escape))
		{
			if(Successometer.Instance.isVisible || Alert.Instance.IsVisible)
                return;
            if (HouseAdAdManager.Instance.IsShowingFullScreenAd)
                HouseAdAdManager.Instance.DismissFullScreenAd();
            else if (_isShowingInterstitialAd == false)
            	HandleNonAdRelatedAndroidBackButton();
        }
	}
	

	
	private void HandleNonAdRelatedAndroidBackButton()
	{
		// The notification goes out before any handling. Then one action runs, in this priority:
		// close the burger menu, close the game menu, exit the game, prompt to quit at the stack
		// root, or pop one view.
		NotificationCenter.Instance.PostNotification(NotificationType.AndroidBackButtonPressed);
		
		if(_isBurgerMenuVisible)
		{
			HideBurgerMenu();
		}
		else if (_isGameMenuVisible)
		{
			HideGameMenu();
		}
		else if(isInGame)
		{
			ExitGame();
		}
		else if(AppNavController.StackCount == 1)
		{
			QuitApp();
		}
		else
		{
			AppNavController.Back();
		}
	}




    #region burger menu

    public void ToggleBurgerMenu()
    {
		if(_isBurgerMenuVisible)
		{
			HideBurgerMenu();
		}
		else
		{
			ShowBurgerMenu();
		}
	}
	
	private void ShowBurgerMenu()
	{
		// Refused when already open, during any root or game transition, or when no user is logged
		// in.
		if(_isBurgerMenuVisible || _isTransitioning || !Session.Instance.IsLoggedIn)
			return;
		
		_isBurgerMenuVisible = true;
				
		if (WillShowBurgerMenu != null)
			WillShowBurgerMenu();
		
		// Target x is the screen width minus 60 on mobile or minus 260 on web; a 640-wide mobile
		// screen gives x = 580.
		float rootViewNewX = (Global.Platform == Platform.Mobile) ? ScreenManager.instance.screenSize.x - 60 : ScreenManager.instance.screenSize.x - 260;
		
		BurgerMenu.CachedGameObject.SetActive(true);
		MainView.CachedCollider.enabled = true;
		AnimateRootView(rootViewNewX, () => { 
			if (DidShowBurgerMenu != null)
				DidShowBurgerMenu(); 
		} );
	}

	public void HideBurgerMenu()
	{
    	if(_isBurgerMenuVisible == false || _isTransitioning)
			return;
		
		// The flag drops at once so a repeat call is ignored, but the menu is deactivated only
		// after the slide back ends.
		_isBurgerMenuVisible = false;
		MainView.CachedCollider.enabled = false;
		AnimateRootView(0.0f, () => { 
				// Resets the menu's y to 0, keeping x and z, before deactivating it, so the next
				// show starts at y 0.
				BurgerMenu.CachedTransform.localPosition = new Vector3(BurgerMenu.CachedTransform.localPosition.x, 0f, BurgerMenu.CachedTransform.localPosition.z);
				BurgerMenu.CachedGameObject.SetActive(false); 
		});
	}
	
	
	/// <summary>
	/// Ignored while another slide runs. The completion runs before _isTransitioning is cleared, so
	/// code called from it still sees a transition and cannot start another one.
	/// </summary>
	private void AnimateRootView(float newX, Action completion)
	{
		if (_isTransitioning) { return; }
		
		_isTransitioning = true;
		
		Vector3 newPosition = new Vector3(newX, MainView.CachedTransform.localPosition.y, MainView.CachedTransform.localPosition.z);

		Go.to(MainView.CachedTransform, 0.3f, new GoTweenConfig().localPosition(newPosition).setEaseType(GoEaseType.SineInOut).onComplete(t =>
		   {
			   if (completion != null)
				   completion();
			   _isTransitioning = false;
		   }));
    }

    #endregion burger menu






	#region account value prompt

	/// <summary>
	/// Instantiates the prompt prefab at z -19, parents it under ModalsView and forwards every
	/// response it raises to completion; a null completion is skipped.
	/// </summary>
	public void ShowAccountValuePrompt(Action<AccountValuePrompt.ResponseAction> completion)
	{
        GameObject accountValuePromptGameObject =
            (GameObject)Instantiate(AppNavController.AccountValueLogin, new Vector3(0, 0, -19), Quaternion.identity);
		
		if (accountValuePromptGameObject == null) { return; }
		
		accountValuePromptGameObject.transform.parent = ModalsView.transform;
		
		AccountValuePrompt accountValuePrompt = accountValuePromptGameObject.GetComponent<AccountValuePrompt>();
		accountValuePrompt.DidRespond += (AccountValuePrompt.ResponseAction response) => {
			
			if (completion != null)
				completion(response);
		};


	}
	#endregion account value prompt
	
	

	#region game menu methods
    public void ToggleGameMenu()
    {
        if (_isGameMenuVisible)
        {
            HideGameMenu();
        }
        else
        {
			ShowGameMenu();
        }
    }

	private void ShowGameMenu()
	{
		// Refused while open or while a game-menu tween runs; _isTransitioning is not checked
		// here.
		if(_isGameMenuVisible || _isAnimatingGameMenu)
			return;
		
		_isGameMenuVisible = true;
		
		// The menu is parked at the right screen edge before activation, so it slides in to x 30
		// on mobile or x 120 on web.
		GameMenu.CachedTransform.localPosition = new Vector3(ScreenManager.instance.screenSize.x, GameMenu.CachedTransform.localPosition.y, GameMenu.CachedTransform.localPosition.z);
		GameMenu.CachedGameObject.SetActive(true);
		
		MainView.CachedCollider.enabled = true;
		
		var gameMenuNewX = Global.Platform == Platform.Mobile ? 30f : 120f;

		AnimateGameMenu(gameMenuNewX, null);
	}

	public void HideGameMenu()
	{
    	if(_isGameMenuVisible == false || _isAnimatingGameMenu)
			return;
		
		_isGameMenuVisible = false;
		
		MainView.CachedCollider.enabled = false;

			// Slides back to the right screen edge and deactivates the menu only when the slide
			// ends.
			var gameMenuNewX = ScreenManager.instance.screenSize.x;
			AnimateGameMenu(gameMenuNewX, () => { 
				GameMenu.CachedGameObject.SetActive(false); 
			});
	}
	
	/// <summary>
	/// Unlike AnimateRootView, the busy flag is cleared before the completion runs, so the
	/// completion may start another game-menu tween.
	/// </summary>
	private void AnimateGameMenu(float newX, Action completion)
	{
		if (_isAnimatingGameMenu) { return; }
		_isAnimatingGameMenu = true;
		var newPosition = new Vector3(newX, GameMenu.CachedTransform.localPosition.y, GameMenu.CachedTransform.localPosition.z);
		Go.to(GameMenu.CachedTransform, 0.3f, new GoTweenConfig().localPosition(newPosition).setEaseType(GoEaseType.SineInOut).onComplete(t =>
		{
			_isAnimatingGameMenu = false;
			if (completion != null)
				completion();
		}));
	}

	#endregion




	#region chat 

	/// <summary>
	/// Chat exists only for multiplayer matches. Checks run in order: muted match, no opponent yet,
	/// guest opponent, guest local user, each showing an alert. A fetch in progress or an open chat
	/// then blocks without a message.
	/// </summary>
	public void ShowChat(Button button = null)
	{
		MultiplayerMatch match = GameController.Instance.Match as MultiplayerMatch;
		if(match == null)
		{
			return;
		}

		if (match.isMuted)
		{
			Alert.Instance.Show("Chat disabled!", "Messages can't be sent in this game.", "Ok", buttonIndex =>
			{
				return;
			});
			return;
		}

		if(match.Opponent == null)
		{
			Alert.Instance.Show("Waiting for Opponent", "You can chat once we match you with another player.", "Ok", buttonIndex =>
            {
                return;   
            });
            return;
		}

		if(match.Opponent.HasTemporaryIdentity)
		{
			Alert.Instance.Show("Chat disabled!", "Your opponent is playing as a guest", "Ok", buttonIndex =>
			{
				return;
			});
			return;
		}

		if(LocalUser.Instance.hasTemporaryIdentity)
		{
			Alert.Instance.Show("Chat disabled!", "Chat disabled when not logged in", "Ok", buttonIndex =>
			{
				return;
			});
			return;
		}

		if(_isFetchingChat)
		{
			return;
		}
	

		if(IsChatOpen)
		{
			return;
		}

		// Without a match uuid nothing happens and no indicator appears.
		if(string.IsNullOrEmpty(match.uuid) == false)
		{
			_isFetchingChat = true;

			Successometer.Instance.Show("Loading...");
			LocalUser.Instance.FetchWebChatToken(match.uuid, (ModelResponse response, string token) =>
			{
				// A timeout, a failure or an empty token each show a two-second status, and only a
				// non-empty token opens chat. _isFetchingChat is cleared in every branch.
				if(response.IsTimeout)
				{
					Successometer.Instance.ShowAndHide (2.0f, Successometer.State.TimedOut);
				}
				else if(response.IsFail)
				{
					Successometer.Instance.ShowAndHide (2.0f, Successometer.State.Failure);
				}
				else if(string.IsNullOrEmpty(token))
				{
					Successometer.Instance.ShowAndHide (2.0f, Successometer.State.Failure, "Try Again");
				}
				else
				{
					Successometer.Instance.Hide ();
					HandleOpeningChat (token);
				}

				_isFetchingChat = false;
			});
		}
	}

	private void HandleOpeningChat(string token)
	{
		var url = GetURLDependingOnMatchType(token);
		OpenChatAndResetChatBadge(url);
	}

	/// <summary>
	/// Reached only after ShowChat found a multiplayer match. Only the exact BlitzMultiplayerMatch
	/// type gets the blitz URL with the match uuid; any other match gets the general URL without
	/// it. The token is URL-escaped, so a '&amp;' inside it becomes %26 and cannot split the query.
	/// </summary>
	private string GetURLDependingOnMatchType(string token)
	{
		var match = GameController.Instance.Match as MultiplayerMatch;
		var playerUUID = LocalUser.Instance.uuid;
		string escapedToken =  WWW.EscapeURL(token);
		if(match.GetType() == typeof(BlitzMultiplayerMatch))
		{
			return String.Format("{0}?player_uuid={1}&match_uuid={2}&token={3}", Global.BlitzChatURL, playerUUID, match.uuid, escapedToken);
		}

		return String.Format("{0}?player_uuid={1}&token={2}", Global.ChatURL, playerUUID, escapedToken);

	}

	private void OpenChatAndResetChatBadge(string url)
	{
		// The badge is zeroed before the page opens.
		GameMenu.gameController.gameView.SetChatBadgeCount(0);
		IsChatOpen = true;

		EtceteraWrapper.ShowWebPage(url, false, true, "Chat");
	}

    /// <summary>
    /// Only web can close chat, through the page's closeFrame function; on other platforms
    /// IsChatOpen is left unchanged.
    /// </summary>
    public void CloseChat()
    {
        if (Global.Platform != Platform.Web)
            return;

        Application.ExternalCall("closeFrame");
        IsChatOpen = false;
    }

    void CancelWebChatToken()
    {
        MultiplayerMatch match = GameController.Instance.Match as MultiplayerMatch;
        // Requests a token for the current match again and discards the reply; without a
        // multiplayer match or uuid nothing is sent.
        if (match != null && !String.IsNullOrEmpty(match.uuid))
        {
            LocalUser.Instance.FetchWebChatToken(match.uuid, (ModelResponse response, string token) =>
            {
            });
        }
    }

	#endregion chat





	#region toggle in/out game
	
	/// <summary>
	/// Refused during any transition or while the burger menu is open. The game view is activated
	/// and notified before the navigation view slides one screen width left.
	/// </summary>
	public void ShowGameView() 
	{
		if(_isTransitioning || _isBurgerMenuVisible)
			return;
		

		_isTransitioning = true;

        var originalPosition = AppNavController.CachedTransform.localPosition;
        var appNavNewX = originalPosition;
        appNavNewX.x -= ScreenManager.instance.screenSize.x;

        GameViewController.CachedGameObject.SetActive(true);

		GameViewController.ViewWillAppear();
		if(AppNavController.CurrentViewController != null)
        	AppNavController.CurrentViewController.ViewWillDisappear();
		
		Go.to(AppNavController.CachedTransform, ViewController.TransitionAnimationDuration, new GoTweenConfig().localPosition(appNavNewX).setEaseType(GoEaseType.CubicIn).onComplete(t => 
         {
			GameViewController.ViewDidAppear(false); 
			if (AppNavController.CurrentViewController != null)
            	AppNavController.CurrentViewController.Enabled = false;
			
			// The stack is emptied, deactivated and put back at its original position, so leaving
			// the game must rebuild it with ResetTo.
			AppNavController.Clear();
         	AppNavController.CachedGameObject.SetActive(false); 
			AppNavController.CachedTransform.localPosition = originalPosition;

			isInGame = true;
			_isTransitioning = false;

			// On the first entry only, the game menu is activated at x 10000, off screen, then
			// deactivated after 0.2 s and put back at its former x.
			if(!_hasShownGame){
				_hasShownGame = true;

                //preload game menu
                float gameMenuX = GameMenu.CachedTransform.localPosition.x;
                GameMenu.CachedTransform.localPosition = new Vector3(10000, GameMenu.CachedTransform.localPosition.y, GameMenu.CachedTransform.localPosition.z);
                GameMenu.CachedGameObject.SetActive(true);
                DelayedLambda(0.2f, () => {
					GameMenu.CachedGameObject.SetActive(false);
					GameMenu.CachedTransform.localPosition = new Vector3(gameMenuX, GameMenu.CachedTransform.localPosition.y, GameMenu.CachedTransform.localPosition.z);
				});
			}



         }));
    }
    
	public void ExitGameView(ViewController viewController = null)
	{
		ExitGameView(viewController, null);
	}

	/// <summary>
	/// A null controller becomes an empty list, which later falls back to the game list view.
	/// </summary>
	public void ExitGameView(ViewController viewController, Action<ViewController> onComplete)
	{
		var viewControllerList = new List<ViewController>();
		if(viewController != null){
			viewControllerList.Add(viewController);
		}

		ExitGameView(viewControllerList, onComplete);
	}
		
	public void ExitGameView(List<ViewController> viewControllerList, Action<ViewController> onComplete)
	{
		StartCoroutine(WaitBeforeExitingGameToViewController(viewControllerList, onComplete));
		
	}
		
	/// <summary>
	/// Waits frame by frame until any game-menu tween ends. A null or empty list falls back to the
	/// game list view, and on web chat closes right after the exit starts.
	/// </summary>
	private IEnumerator WaitBeforeExitingGameToViewController(List<ViewController> viewControllerList, Action<ViewController> onComplete)
	{	
		while(_isAnimatingGameMenu){
			yield return null;
		}
		
		if(viewControllerList == null){
			viewControllerList = new List<ViewController>();}
		
		if(viewControllerList.Count == 0){		
					viewControllerList.Add(AppNavController.GameListViewController);}
		
		ExitGameToViewController(viewControllerList, onComplete);
		
		if(Global.Platform == Platform.Web)
			CloseChat();
	}
		
	/// <summary>
	/// Ignored during any transition. The navigation view is placed one screen width left,
	/// activated and slid back to its original spot. Only then is the stack reset to vcList sliding
	/// from the left, with onComplete passed through, before the in-game and transition flags
	/// clear.
	/// </summary>
	private void ExitGameToViewController(List<ViewController> vcList, Action<ViewController> onComplete)
	{
		if(_isTransitioning)
			return;
		
		_isTransitioning = true;
		
		Vector3 originalPosition = AppNavController.CachedTransform.localPosition;
		Vector3 appNavNewX = originalPosition;
		appNavNewX.x -= ScreenManager.instance.screenSize.x;
		
		AppNavController.CachedTransform.localPosition = appNavNewX;
		AppNavController.CachedGameObject.SetActive(true);
		GameViewController.ViewWillDisappear();
		
		Go.to(AppNavController.CachedTransform, ViewController.TransitionAnimationDuration, new GoTweenConfig().localPosition(originalPosition).setEaseType(GoEaseType.CubicIn).onComplete(t => 
		{
			AppNavController.ResetTo(vcList, false, ViewController.TransitionStyle.SlideFromLeft, onComplete);
			GameViewController.Enabled = false;
			isInGame = false;			
			_isTransitioning = false;
		}));
	}
	
	void ExitGame()
	{		
		GameController.Instance.ExitGame(null);
	}


	
	#endregion






	/// <summary>
	/// Button index 1, the second button, quits; any other answer re-arms the prompt.
	/// </summary>
	public void QuitApp()
	{
		if(_isInQuitAppAlertView)
			return;
		
		_isInQuitAppAlertView = true;
		
		Alert.Instance.Show("Exit Game", "Are you sure you want to quit?", "No", "Yes", pressedButton =>
        {
            if (pressedButton == 1)
                Application.Quit();
            else
                _isInQuitAppAlertView = false;
        });
	}


	public void GoToGameListView(bool animate)
	{	
		// In game, leaving goes through the GameController exit; otherwise the stack resets
		// straight to the game list, ignoring animate in the in-game case.
		if (isInGame) { 
			ExitGame();
		} else { 
			AppNavController.ResetTo(AppNavController.GameListViewController, animate);
		}		
	}
	
	/// <summary>
	/// Sets the starting visibility: main view, modals and navigation on; the platform's menus and
	/// the game view off; the resume modal off when one is assigned.
	/// </summary>
	void SetupScene()
	{
		MainView.CachedGameObject.SetActive(true);
		ModalsView.SetActive(true);
		AppNavController.CachedGameObject.SetActive(true);
		GameMenu.CachedGameObject.SetActive(false);
		BurgerMenu.CachedGameObject.SetActive(false);
		GameViewController.CachedGameObject.SetActive(false);

		if(clickToResumeModal != null)
			clickToResumeModal.SetActive(false);
	}
	
	#region Ad Stuff
	
	public void BannerAdShowingChanged()
	{
		bool isAdShowing = AdsManager.Instance.IsBannerAdShowing;

		float animationDuration = 0.4f;
		// When the banner shows, the background tweens over 0.4 s to the house banner's visible
		// spot, one unit further in z, and is activated when the tween begins. When it hides, the
		// background snaps to the hidden spot and is deactivated at once.
		if (isAdShowing) {
			var houseVisiblePos = HouseAdAdManager.houseBannerAdVisiblePos;
			Vector3 houseVisiblePos2 = new Vector3 (houseVisiblePos.x, houseVisiblePos.y, houseVisiblePos.z + 1);
			Go.to (bannerBackground.CachedTransform, animationDuration, new GoTweenConfig().localPosition (houseVisiblePos2).setEaseType (GoEaseType.CubicInOut).onBegin ((s) => {
					if (!bannerBackground.CachedGameObject.activeSelf) {
						bannerBackground.CachedGameObject.SetActive (true);                        
					}
				}));
		} else {
			var houseHiddenPos = HouseAdAdManager.houseBannerAdHiddenPos;
			Vector3 houseHiddenPos2 = new Vector3 (houseHiddenPos.x, houseHiddenPos.y, houseHiddenPos.z + 1);
			bannerBackground.CachedTransform.localPosition = houseHiddenPos2;
			if (bannerBackground.CachedGameObject.activeSelf) {
				bannerBackground.CachedGameObject.SetActive (false);    
			}
		}
    }
    
    /// <summary>
    /// The blocker is shown only when the ads manager asks for it, but the back key is ignored for
    /// every interstitial until it finishes.
    /// </summary>
    private void WillShowInterstitialAdWithOrWithoutAdBlockerEventHandler(bool shouldEnableAdBlocker)
    {
		_isShowingInterstitialAd = true;

        adsColliderBlocker.SetActive(shouldEnableAdBlocker);
    }
    
    private void FinishedShowingInterstitialAdEventHandler()
    {
		_isShowingInterstitialAd = false;
		
        adsColliderBlocker.SetActive(false);
    }
	
	#endregion
    
    #region KEYBOARD EVENTS
	
	private void KeyboardWillOpen()
	{
		// The global blocker is toggled only when the keyboard shows its input field; with
		// hideInput set, opening and closing leave it as it is.
		if(TouchScreenKeyboard.hideInput == false)
        	globalColliderBlocker.SetActive(true);
	}
	
	void KeyboardDidClose()
	{
		if(TouchScreenKeyboard.hideInput == false)
       		globalColliderBlocker.SetActive(false);
	}

	#endregion
}
