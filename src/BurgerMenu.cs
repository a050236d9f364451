/*
 * Drives the slide-out app menu. Start connects each assigned button's tap to a handler,
 * subscribes to session-status and ad-free notifications, and writes the version label. Each of
 * those events leads to Layout. Layout shows or hides buttons by registration state and restacks
 * the lower buttons relative to the Tweet (or Share) button's Y. It also grows or shrinks the
 * scroll content height depending on whether the ad-free row is visible. Navigation handlers go
 * through Show, which closes the menu before resetting the navigation stack to the chosen
 * controller.
 */
using UnityEngine;

public class BurgerMenu : BehaviourBase {
	public Button BetaFeedbackButton;
	public Button BuyAdFreeButton;
	public Label BuyAdFreeLabel;
	public Button GameListButton;
	public Button NewGameButton;
	public Button StatsButton;
	public Button EnableMultiplayerButton;
	public Button InviteFacebookButton;
	public Button InviteEmailButton;
	public Button InviteSMSButton;
	public Button FacebookPageButton;
	public Button ShareFacebookButton;
	public Button TweetButton;
	public Button AccountSettingsButton;
	public Button GameSettingsButton;
	public Button HelpButton;
	public GameObject AdsFree;
	public Transform EverythingBelowAdsFree;
	public Label VersionLabel;

	/// <summary>
	/// Y of the Tweet button, or of the Share button when Tweet is unassigned. Layout places Game
	/// Settings and Help at fixed offsets below it. It is refreshed on every autolayout pass, so
	/// those offsets follow the laid-out positions.
	/// </summary>
	private float _initialTweetButtonY;
	private DraggableView _draggableView;
	/// <summary>
	/// Captured on the first Layout call only. The 84-unit shrink applied when the ad-free row is
	/// hidden is therefore always taken from the untouched height and never compounds across
	/// repeated Layout calls.
	/// </summary>
	private float _originalContentHeight;
	private bool _firstLayoutCalled = false;

	public void Awake() {
		// Fetched in Awake because Layout reads the scroll content size, and Layout already runs
		// from Start's first AutolayoutUpdated call.
		_draggableView = GetComponent<DraggableView>();
	}

	public void Start() {
		// Runs one layout pass before subscribing, so positions are set even if the Autolayout
		// never raises LayoutUpdated.
		AutolayoutUpdated();
		// Listens on the same button whose Y AutolayoutUpdated reads. ShareFacebookButton must be
		// assigned whenever TweetButton is not.
		Autolayout autoLayout = TweetButton != null ? TweetButton.GetComponent<Autolayout>() : ShareFacebookButton.GetComponent<Autolayout>();
		if (autoLayout != null) {
			autoLayout.LayoutUpdated += AutolayoutUpdated;
		}
		Session.Instance.StatusDidChange += SessionStatusDidChange;
		NotificationCenter.Instance.AddListener(AdFreeChanged, NotificationType.AdFreeChanged);

		if (BetaFeedbackButton != null) {
			BetaFeedbackButton.OnTap += BetaFeedback;
		}
		if (BuyAdFreeButton != null) {
			BuyAdFreeButton.OnTap += BuyAdFree;
		}
		if (GameListButton != null) {
			GameListButton.OnTap += ShowGameList;
		}
		if (NewGameButton != null) {
			NewGameButton.OnTap += ShowNewGame;
		}
		if (StatsButton != null) {
			StatsButton.OnTap += ShowStats;
		}
		if (EnableMultiplayerButton != null) {
			EnableMultiplayerButton.OnTap += EnableMultiplayer;
		}
		if (InviteFacebookButton != null) {
			InviteFacebookButton.OnTap += InviteViaFacebook;
		}
		if (InviteEmailButton != null) {
			InviteEmailButton.OnTap += InviteViaEmail;
		}
		if (InviteSMSButton != null) {
			InviteSMSButton.OnTap += InviteViaSMS;
		}
		if (FacebookPageButton != null) {
			FacebookPageButton.OnTap += ShowFacebookPage;
		}
		if (ShareFacebookButton != null) {
			ShareFacebookButton.OnTap += ShareFacebook;
		}
		if (TweetButton != null) {
			TweetButton.OnTap += Tweet;
		}
		if (AccountSettingsButton != null) {
			AccountSettingsButton.OnTap += ShowAccountSettings;
		}
		if (GameSettingsButton != null) {
			GameSettingsButton.OnTap += ShowGameSettings;
		}
		if (HelpButton != null) {
			HelpButton.OnTap += ShowHelp;
		}

		// The suffix stays empty for the production server; staging and local servers get a marker
		// appended to the version text.
		string serverLabel = string.Empty;
		if (Global.Server == Global.ServerType.Staging) {
			serverLabel = " *STAGING*";
		} else if (Global.Server == Global.ServerType.Local) {
			serverLabel = " *DEV*";
		}
		VersionLabel.text = string.Format("Domino! v{0} ({1}){2} Melvenex, LLC", "2.7.6", 331, serverLabel);

		// Opens the menu scrolled to the top.
		_draggableView.ScrollToPosition(0, 0);
		
		// Also re-runs Layout on the device-level ad-free change, through the same handler as the
		// account-level notification registered above.
		NotificationCenter.Instance.AddListener(AdFreeChanged, NotificationType.DeviceAdFreeChanged);
	}

	public void AutolayoutUpdated() {
		_initialTweetButtonY = TweetButton != null ? TweetButton.CachedTransform.localPosition.y : ShareFacebookButton.CachedTransform.localPosition.y;
		Layout();
	}

	public void BetaFeedback(Button button) {
		string subject = "Android Beta Feedback";

		EtceteraWrapper.ShowEmailComposer("beta-feedback@support.example", subject, Global.EmailDiagnosticInfo(), false);
	}

	public void AdFreeChanged(Notification note) {
		Layout();
	}

	void ResetAdFree() {
		Successometer.Instance.Show("Loading...");
		AdFreeIAPManager.Instance.ResetAdFree();
	}

	/// <summary>
	/// In a development build where ad-free is already active, the button resets the purchase
	/// behind a loading indicator. Otherwise it prompts to buy or restore. In development builds,
	/// Layout relabels the button to match.
	/// </summary>
	public void BuyAdFree(Button button) {
		if (Global.IsDevelopmentBuild && Session.Instance.IsAdFree) {
			Debug.Log("BurgerMenu: ResetAdFree");
			ResetAdFree();
		} else {
			AdFreeIAPManager.Instance.PromptForPurchaseOrRestoreAdFree();
		}
	}

	public void ShowGameList(Button button) {
		Show(RootView.Instance.AppNavController.GameListViewController);
	}

	/// <summary>
	/// Registered users go to the multiplayer match-type picker; everyone else gets the
	/// single-player picker.
	/// </summary>
	public void ShowNewGame(Button button) {
		if (Session.Instance.IsRegisteredUser) {
			Show(RootView.Instance.AppNavController.MultiplayerMatchTypeSelectViewController);
		} else {
			Show(RootView.Instance.AppNavController.SinglePlayerMatchTypeSelectViewController);
		}
	}

	public void ShowStats(Button button) {
		Show(RootView.Instance.AppNavController.StatsViewController);
	}

	/// <summary>
	/// Offers sign-up or login and tracks the choice before navigating; any other response leaves
	/// the menu as it is.
	/// </summary>
	public void EnableMultiplayer(Button button) {
		RootView.Instance.ShowAccountValuePrompt(delegate(AccountValuePrompt.ResponseAction response) {
			if (response == AccountValuePrompt.ResponseAction.Signup) {
				AnalyticsManager.Instance.TrackEvent(AnalyticsKey.BurgerMenuSignUp);
				Show(RootView.Instance.AppNavController.SignUpViewController);
			} else if (response == AccountValuePrompt.ResponseAction.Login) {
				AnalyticsManager.Instance.TrackEvent(AnalyticsKey.BurgerMenuLogin);
				Show(RootView.Instance.AppNavController.LoginViewController);
			}
		});
	}

	public void InviteViaFacebook(Button button) {
		// Layout re-runs once the invite callback fires.
		SocialSharing.InviteViaFacebook(delegate {
			Layout();
		});
	}

	public void InviteViaEmail(Button button) {
		SocialSharing.InviteViaEmail();
	}

	public void InviteViaSMS(Button button) {
		SocialSharing.InviteViaSMS();
	}

	public void ShowFacebookPage(Button button) {
		SocialSharing.ShowFacebookPage();
	}

	public void ShareFacebook(Button button) {
		// Layout re-runs once the share callback fires.
		SocialSharing.ShareViaFacebook(delegate {
			Layout();
		});
	}

	public void Tweet(Button button) {
		SocialSharing.ShareViaTwitter();
	}

	public void ShowAccountSettings(Button button) {
		Show(RootView.Instance.AppNavController.AccountSettingsViewController);
	}

	public void ShowGameSettings(Button button) {
		Show(RootView.Instance.AppNavController.GameSettingsViewController);
	}

	public void ShowHelp(Button button) {
		Show(RootView.Instance.AppNavController.HelpViewController);
	}

	/// <summary>
	/// Hides the menu first, then makes vc the new starting point of the navigation stack through
	/// ResetTo.
	/// </summary>
	void Show(ViewController vc) {
		RootView.Instance.HideBurgerMenu();
		RootView.Instance.AppNavController.ResetTo(vc, false);
	}

	public void SessionStatusDidChange() {
		Layout();
	}

	/// <summary>
	/// Example: with the Tweet button at Y=-300, a guest gets Game Settings at -384 and Help at
	/// -444. A registered user, who also sees Stats and Account Settings, gets them at -444 and
	/// -504, one 60-unit row lower.
	/// </summary>
	void Layout() {
		if (!_firstLayoutCalled) {
			_originalContentHeight = _draggableView.contentView.Size.y;
			_firstLayoutCalled = true;
		}
		
		// Guests see Enable Multiplayer instead of Stats and Account Settings, so the two buttons
		// below move up by one row.
		if (!Session.Instance.IsRegisteredUser) {
			StatsButton.CachedGameObject.SetActive(false);
			EnableMultiplayerButton.CachedGameObject.SetActive(true);
			AccountSettingsButton.CachedGameObject.SetActive(false);
			GameSettingsButton.CachedTransform.localPosition = new Vector3(GameSettingsButton.CachedTransform.localPosition.x, _initialTweetButtonY - 84, GameSettingsButton.CachedTransform.localPosition.z);
			HelpButton.CachedTransform.localPosition = new Vector3(HelpButton.CachedTransform.localPosition.x, _initialTweetButtonY - 144, HelpButton.CachedTransform.localPosition.z);
		} else {
			StatsButton.CachedGameObject.SetActive(true);
			EnableMultiplayerButton.CachedGameObject.SetActive(false);
			AccountSettingsButton.CachedGameObject.SetActive(true);
			GameSettingsButton.CachedTransform.localPosition = new Vector3(GameSettingsButton.CachedTransform.localPosition.x, _initialTweetButtonY - 144, GameSettingsButton.CachedTransform.localPosition.z);
			HelpButton.CachedTransform.localPosition = new Vector3(HelpButton.CachedTransform.localPosition.x, _initialTweetButtonY - 204, HelpButton.CachedTransform.localPosition.z);
		}
		
		// The ad-free row is shown on mobile while ads are still on. It is also shown in any
		// mobile development build, which keeps BuyAdFree's reset branch reachable. Content below
		// it stays at Y=0 and the full height is used.
		if ((Global.IsDevelopmentBuild || !Session.Instance.IsAdFree) && Global.Platform == Platform.Mobile) {
			if (AdsFree != null) {
				AdsFree.SetActive(true);
			}
			Vector3 position = EverythingBelowAdsFree.localPosition;
			position.y = 0;
			EverythingBelowAdsFree.localPosition = position;
			_draggableView.contentView.Size = new Vector2(_draggableView.contentView.Size.x, _originalContentHeight);
		} else {
			if (AdsFree != null) {
				AdsFree.SetActive(false);
			}
			// With the row hidden on mobile, content below it moves up 84 and the scroll height
			// shrinks by the same 84. On other platforms only the original height is restored.
			if (Global.Platform == Platform.Mobile) {
				Vector3 position = EverythingBelowAdsFree.localPosition;
				position.y = 84;
				EverythingBelowAdsFree.localPosition = position;
				_draggableView.contentView.Size = new Vector2(_draggableView.contentView.Size.x, _originalContentHeight - 84);
			} else {
				_draggableView.contentView.Size = new Vector2(_draggableView.contentView.Size.x, _originalContentHeight);
			}
			
		}
		// The label text is swapped only in development builds; other builds keep the label's
		// existing text.
		if (Global.IsDevelopmentBuild) {
			if (Session.Instance.IsAdFree) {
				if (BuyAdFreeLabel != null) {
					BuyAdFreeLabel.text = "Reset Ye to an Ad-filled Hell!";
				}
			} else {
				if (BuyAdFreeLabel != null) {
					BuyAdFreeLabel.text = "Play Ad-Free!";
				}
			}
		}
	}
}
