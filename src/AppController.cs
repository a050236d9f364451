/*
 * Drives app start-up and lifecycle as a scene behaviour reached through a static Instance. Start
 * runs ordered set-up (first-launch logging, data migration, volume, ads, analytics, rating
 * prompt), then opens or migrates the login session. Once remote config is fetched, the user lands
 * on a saved blitz match, the game list or the welcome screen. Pause, resume and quit update the
 * user's online status, refetch config and raise AppDidOpen and AppWillClose for other listeners.
 * Each remote config fetch also refreshes ad caching and banner visibility.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;

public class AppController : BehaviourBase {

	public static AppController Instance;

	public static string VolumePrefsKey = "VolumePrefsKey";

	public event Action AppDidOpen;
	public event Action AppWillClose;
	public VideoRewardsManager videoRewardsManager;

	private LanroRiaMailboxes _mailbox;
	private Session _session = Session.Instance;

	public BlitzChallengeAlertHandler blitzChallengeAlertHandler;

	private RemoteConfigService _remoteConfigService;
	private AdWaterfallConfigService _adConfigService;
	private bool _hasOpenedSession;

	public AudioListener AudioListener;


	/// <summary>
	/// Instance is set here and cleared in OnDestroy; BranchIOHandler waits for it to be non-null
	/// before subscribing.
	/// </summary>
	public void Awake () {
		Instance = this;
		_remoteConfigService = RemoteConfigService.Instance;
		_adConfigService = AdWaterfallConfigService.Instance;
		Application.targetFrameRate = 60;
	}

	public void OnDestroy () {
		Instance = null;
	}

	public void Start () {
		// Runs before RatePrompt.OnApplicationLaunch below and treats the absence of the rating
		// prompt's date key as a first launch.
		LogFirstLaunch();
		MigrationManager.Instance.Migrate();
		videoRewardsManager = new VideoRewardsManager ();
		URLClient.userAgentString = Global.UserAgentString;
		SetInitialVolume();
		AdsManager.Instance.Init();
		AnalyticsManager.Instance.StartSession();
		RatePrompt.OnApplicationLaunch();
		blitzChallengeAlertHandler = new BlitzChallengeAlertHandler ();
	    _mailbox = new LanroRiaMailboxes();

		// Both paths finish in OnSessionOpen.
		if (MigrationManager.Instance.MigrateLogin) {
			_session.MigrationLogin(OnSessionOpen);
		} else {
			_session.OpenSession(OnSessionOpen);
		}

	}

	private void LogFirstLaunch () {
		bool neverHadPromptDate = !CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.HasKey("RatePrompt._updateOrLastPromptDate");
		if (neverHadPromptDate) {
			AnalyticsManager.Instance.TrackEvent(AnalyticsKey.FirstOpen);
		}
	}

	private void OnSessionOpen () {
		Successometer.Instance.Show();
		// The loading indicator stays up until the first remote config fetch completes. Login and
		// sign-up handlers are attached only after that fetch, and each later login or sign-up
		// triggers another fetch.
		FetchRemoteConfig(() => {
			Successometer.Instance.Hide();
			_session.DidLogin += DidSignUpOrLogin;
			_session.DidSignUp += DidSignUpOrLogin;
			if (_session.IsLoggedIn) {
				OnAppOpen();
				// A saved or pending blitz match takes over navigation; otherwise, after half a
				// second, the game list opens unless the app was launched from a push
				// notification.
				if (GoToBlitz()) {
					return;
				}
				DelayedLambda(0.5f, () => {
					if (! PushNotificationReceiptHandler.Instance.openedFromPushNotification) {
						RootView.Instance.GoToGameListView(false);
					}
				});
			} else {
				RootView.Instance.AppNavController.ResetTo(RootView.Instance.AppNavController.WelcomeViewController, false);
			}
			// Set only after the first fetch completes, so a resume before then does not start a
			// second fetch.
			_hasOpenedSession = true;
		});
	}

	private void DidSignUpOrLogin () {
		FetchRemoteConfig();
	}

	private bool GoToBlitz () {
		if (LocalUser.Instance.HasActiveBlitzMatch) {
			// Each blitz path fetches the config again before loading the match.
			FetchRemoteConfig(() => {
				LoadSavedBlitzMatch();
			});
			return true;
		} else if (LocalUser.Instance.HasPendingBlitzMatch) {
			FetchRemoteConfig(() => {
				LoadSavedPendingBlitzMatch();
			});
			return true;
		}
		return false;
	}

    private void FetchRemoteConfig () {
        FetchRemoteConfig(null);
    }

	private void FetchRemoteConfig (Action completion) {
		_remoteConfigService.Fetch(() => {
			// When the mandatory update alert is shown, the advisory is skipped.
			if (!ShowMandatoryUpdateIfNeeded()) {
				Advisory.ShowAdvisoryIfAvailable();
			}
			AdsManager.Instance.IsRemoteConfigFinishedLoading = true;
			AdsManager.Instance.ResetBannerAdProvider();
            Ads.NativeAds.NativeAdService.Instance.RequestAdsCache();
			AdsManager.Instance.CacheVideoAdIfNotAdFree();
			// The banner is turned on only outside a game and when config enables it; it is never
			// turned off here.
			if (!RootView.Instance.isInGame && _remoteConfigService.Config.BannerAdsEnabled) {
				AdsManager.Instance.SetShowBannerAd(true);
			}
			if (completion != null) {
				completion();
			}
		});
	}

	private void LoadSavedBlitzMatch () {
		BlitzMultiplayerMatch.CheckForBlitzMatch(LocalUser.Instance.BlitzMatchID,  (ModelResponse response, BlitzMultiplayerMatch match) => {
			if (response.IsSuccess) {
				GameController.Instance.ShowGame(match);

			} else {
				// A failed lookup clears the saved ID, so the next launch does not try the same
				// match again.
				LocalUser.Instance.BlitzMatchID = null;
				if (! PushNotificationReceiptHandler.Instance.openedFromPushNotification) {
					Alert.Instance.Show("Expired", "The blitz match you were in has expired.", (buttonIndex) => {
						RootView.Instance.GoToGameListView(false);
					});
				}
			}
		});
	}

	private void LoadSavedPendingBlitzMatch () {
		BlitzMultiplayerMatch match = new BlitzMultiplayerMatch();
		GoToBlitzMatchingView(match);
	}

	private void GoToBlitzMatchingView (BlitzMultiplayerMatch match) {
		LocalUser.Instance.BlitzMatchID = null;
		// The stack becomes game list, match type selection, then blitz matching, so back
		// navigation returns through those screens.
		List<ViewController> viewControllerFlow =  GetViewControllerFlow(RootView.Instance.AppNavController.BlitzMatchingViewController);
		// The callback hands the match to the matching screen when the created controller is a
		// BlitzMatchingViewController.
		RootView.Instance.AppNavController.ResetTo(viewControllerFlow, false, ViewController.TransitionStyle.SlideFromRight, (ViewController vc) => {
			BlitzMatchingViewController controller = vc as BlitzMatchingViewController;
			if (controller != null) {
				controller.match = match;
			}
		});
	}


	private List<ViewController> GetViewControllerFlow (ViewController lastVC) {
		return new List<ViewController>() { RootView.Instance.AppNavController.GameListViewController, RootView.Instance.AppNavController.MultiplayerMatchTypeSelectViewController, lastVC };
	}

	public void OnApplicationPause (bool paused) {
		// While a purchase is in progress or chat is open, pause and resume are ignored entirely,
		// leaving online status, the rating prompt and config untouched.
		if (AdFreeIAPManager.Instance.IsCurrentlyPurchasing) {
			return;
		}
        if (RootView.Instance.IsChatOpen) {
            return;
        }
		if (paused) {
			OnAppClose();
			RatePrompt.OnApplicationPause();
			RootView.Instance.HideGameMenu();
			
		} else {
			if (_hasOpenedSession) {
				FetchRemoteConfig();
			}
			RatePrompt.OnApplicationResume();
			OnAppOpen();
		}
	}

	public void OnApplicationQuit () {
		_session.DidLogin -= DidSignUpOrLogin;
		_session.DidSignUp -= DidSignUpOrLogin;
		OnAppClose();
		AnalyticsManager.Instance.EndSession ();
	}

	private void OnAppOpen () {
		if (AdFreeIAPManager.Instance.IsCurrentlyPurchasing) {
			return;
		}
        if (RootView.Instance.IsChatOpen) {
            return;
        }
		// Guests skip the online status update, but AppDidOpen is still raised for them.
		if (_session.IsRegisteredUser) {
			SetOnlineStatus();
		}

		if (AppDidOpen != null) {
			AppDidOpen();
		}
	}

	private void SetOnlineStatus () {
		// Inside a multiplayer game, the match uuid goes with the online flag.
		if (RootView.Instance.isInGame && GameController.Instance.IsMultiplayer) {
			MultiplayerMatch match = GameController.Instance.Match as MultiplayerMatch;
			LocalUser.Instance.UpdateOnlineStatus(true, match.uuid);
		} else {
			LocalUser.Instance.UpdateOnlineStatus(true);
		}
	}

	private void OnAppClose () {
		// Guests return here, so AppWillClose is raised only for registered users.
		if (! _session.IsRegisteredUser) {
			return;
		}
		if (AdFreeIAPManager.Instance.IsCurrentlyPurchasing) {
			return;
		}
        if (RootView.Instance.IsChatOpen) {
            return;
        }
		LocalUser.Instance.UpdateOnlineStatus(false);
		Device.Instance.PushNotificationPreferences.Synchronize();
		if (AppWillClose != null) {
			AppWillClose();
		}
	}

	public bool ShowMandatoryUpdateIfNeeded () {
		if (!RemoteConfigService.Instance.Config.NeedsMandatoryUpdate) {
			return false;
		}
		Alert.Instance.Show ("Update Required", "Please update to the newest version.", "OK", (buttonIndex) => {
			Application.OpenURL (Global.AppStoreURL);
		}, true);
		return true;
	}

	public void LikeFacebook (Button button) {
		EtceteraWrapper.ShowWebPage ("http://www.facebook.com/pages/ExampleGame/1000000000000000", false, false);
	}

	public void RateAppStore (Button button) {
		string appStoreUrl = string.Format(Global.RateURL);
		Application.OpenURL(appStoreUrl);
	}

	private void SetInitialVolume () {
		// A value of -1 marks no saved volume; in that case the listener's current volume is
		// stored instead of being changed.
		float volume = ObscuredPrefs.GetFloat(AppController.VolumePrefsKey, -1.0f);
		if (volume >= 0.0f) {
			AudioListener.volume = volume;
		} else {
			ObscuredPrefs.SetFloat(AppController.VolumePrefsKey, AudioListener.volume);
		}
	}

	public float Volume {
		get {
			return AudioListener.volume;
		} set {
			AudioListener.volume = value;
			ObscuredPrefs.SetFloat(AppController.VolumePrefsKey, value);
		}
	}
}
