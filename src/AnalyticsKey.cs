/// <summary>
/// Holds the string names shared by analytics calls: event keys passed as the first argument to
/// AnalyticsManager.TrackEvent or TrackMatchEvent, parameter names, and the values those parameters
/// take. Within each group, event names, parameter names and parameter values sit side by side. A
/// value such as AdFormatBanner is meant to follow its parameter name AdFormat in a name/value pair
/// rather than be sent as an event.
/// </summary>
public static class AnalyticsKey {

	/// <summary>
	/// AppController sends this once, when a rating-prompt preference key is absent, which it takes
	/// as the first launch.
	/// </summary>
	public static string FirstOpen = "first-open";

	// First Exprerience
	public static string WelcomePlayNow = "welcome-play-now";
	public static string WelcomeSignUp = "welcome-signup";
	public static string WelcomeLogin = "welcome-login";
	public static string PostTutorialSignUp = "post-tutorial-signup";
	public static string PostTutorialLogin = "post-tutorial-login";
	public static string BurgerMenuSignUp = "burger-menu-signup";
	public static string BurgerMenuLogin = "burger-menu-login";
	public static string MatchSelectSignUp = "match-select-signup";
	public static string MatchSelectLogin = "match-select-login";
	public static string PlayAsGuest = "play-as-guest";
	public static string SignUp = "signup";
	public static string Login = "login";
	public static string AccountCreated = "account-created";
	public static string RecoverPassword = "recover-password";
	public static string RecoverLogin = "recover-login";
	public static string LoginHelpContactSupport = "login-help-contact-support";
	public static string AuthType = "auth-type";
	/// <summary>
	/// AuthTypeGuest and PlayerTypeGuest share the value "guest"; only the parameter name they are
	/// paired with tells them apart.
	/// </summary>
	public static string AuthTypeGuest = "guest";
	public static string AuthTypeEmail = "email";
	public static string AuthTypeFacebook = "facebook";

	// Tutorial Steps
	public static string TutorialStep1 = "tutorial-step-1";
	public static string TutorialStep2 = "tutorial-step-2";
	public static string TutorialStep3 = "tutorial-step-3";
	public static string TutorialStep4 = "tutorial-step-4";
	public static string TutorialStep5 = "tutorial-step-5";
	public static string TutorialStep6 = "tutorial-step-6";
	public static string TutorialStep7 = "tutorial-step-7";
	public static string TutorialStep8 = "tutorial-step-8";
	public static string TutorialStep9 = "tutorial-step-9";
	public static string TutorialStep10 = "tutorial-step-10";
	public static string TutorialComplete = "tutorial-complete";
	/// <summary>
	/// The field is named TutorialQuit, but the string recorded is "tutorial-skip".
	/// </summary>
	public static string TutorialQuit = "tutorial-skip";

	// Play
	public static string StartMatch = "match-start";
	public static string MatchMove = "match-move";
	public static string MatchComplete = "match-complete";

	// Match properties
	public static string PlayerType = "player-type";
	public static string PlayerTypeRegisteredUser = "registered-user";
	public static string PlayerTypeGuest = "guest";
	public static string MatchType = "match-type";
	public static string MatchTypeClassic = "classic";
	public static string MatchTypeBlitz = "blitz";
	/// <summary>
	/// Any match that is not casual multiplayer, blitz or tutorial is reported with this value.
	/// </summary>
	public static string MatchTypeAI = "ai";
	public static string MatchTypeTutorial = "tutorial";
	public static string MatchVariant = "match-variant";
	public static string MatchDifficulty = "match-difficulty";
	/// <summary>
	/// Added only when TrackMatchEvent receives a non-empty detail argument.
	/// </summary>
	public static string MatchDetail = "match-detail";
	public static string MatchDetailWin = "win";
	public static string MatchDetailLoss = "loss";
	public static string MatchDetailRematch = "rematch";
	public static string MatchDetailNew = "new";
	public static string MatchDetailRandom = "random";
	public static string MatchDetailOpponent = "opponent";

	// Ads
	public static string RequestAd = "ad-request";
	public static string DisplayAd = "ad-display";
	public static string AdFailed = "ad-failed";
	public static string AdAction = "ad-action";
	/// <summary>
	/// AdFormat and AdProvider are parameter names, unlike the event keys above them.
	/// </summary>
	public static string AdFormat = "format";
	public static string AdFormatBanner = "banner";
	public static string AdFormatInterstitial = "interstitial";
	public static string AdFormatVideo = "video";
	public static string AdProvider = "provider";

	// Push Notifications
	public static string PushNotificationRegister = "push-notification-register";
	public static string PostPushToken = "post-push-token";
	public static string ClearPushToken = "clear-push-token";
	public static string Platform = "platform";
	/// <summary>
	/// Action is a parameter name whose value is one of the three Action* strings that follow,
	/// marking an attempt and its outcome.
	/// </summary>
	public static string Action = "action";
	public static string ActionAttempt = "attempt";
	public static string ActionSucceed = "succeed";
	public static string ActionFail = "fail";

	// Cheat Debugging
	public static string CheatDebugging = "cheat-debugging";
	public static string CheatDebuggingEvent = "cheat-debugging-event";
}
