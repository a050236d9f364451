/*
 * Serves as a catalogue of the app's screens and modals: each property loads its prefab asset from
 * a Resources folder by a fixed path, so navigation code asks for a view by property and gets the
 * asset rather than a live scene object. Nothing is cached, and every read calls Resources.Load
 * again. Three entries (account settings, create username and welcome) pick a separate web asset
 * when Global.Platform is Web.
 */
using UnityEngine;

public class AppNavController : NavigationController
{
    /// <summary>
    /// The platform is checked on each read, so the returned asset follows Global.Platform at the
    /// time of the call; e.g. on Web this loads Views/WebAccountSettingsView.
    /// </summary>
    public ViewController AccountSettingsViewController { get {
            string resourcePath = Global.Platform == Platform.Web ? "Views/WebAccountSettingsView" : "Views/AccountSettingsView";
            // Resources.Load returns null, with no exception, when no ViewController asset exists
            // at the path, so a renamed or moved prefab surfaces only as a null result. The prefab
            // must carry a ViewController component for this typed load to find it.
            return Resources.Load<ViewController>(resourcePath);
        }
    }

    /// <summary>
    /// Modals are loaded as plain GameObjects from the Modals folder, unlike the views, which are
    /// typed as ViewController.
    /// </summary>
    public GameObject AccountValue { get { return Resources.Load<GameObject>("Modals/AccountValue"); } }
    public GameObject AccountValueLogin { get { return Resources.Load<GameObject>("Modals/AccountValueLogin"); } }
    /// <summary>
    /// Paths are relative to a Resources folder and carry no file extension.
    /// </summary>
    public ViewController BlitzMatchingViewController { get { return Resources.Load<ViewController>("Views/BlitzMatchingView"); } }
    public ViewController BlockedUsersViewController { get { return Resources.Load<ViewController>("Views/BlockedUsersView"); } }
    public ViewController ChangePasswordViewController { get { return Resources.Load<ViewController>("Views/ChangePasswordView"); } }
    public ViewController CreateUsernameViewController { get { 
            // Non-web platforms use the Mobile-prefixed asset, unlike the other two platform
            // switches, which fall back to the unprefixed name.
            string resourcePath = Global.Platform == Platform.Web ? "Views/WebCreateUsernameView" : "Views/MobileCreateUsernameView";
            return Resources.Load<ViewController>(resourcePath);
    } }
    public ViewController EmailLoginViewController { get { return Resources.Load<ViewController>("Views/EmailLoginView"); } }
    public ViewController EmailSignUpViewController { get { return Resources.Load<ViewController>("Views/EmailSignUpView"); } }
    public ViewController FacebookFriendsViewController { get { return Resources.Load<ViewController>("Views/FacebookFriendsView"); } }
    public ViewController ForgotLoginViewController { get { return Resources.Load<ViewController>("Views/ForgotLoginView"); } }
    public ViewController ForgotPasswordViewController { get { return Resources.Load<ViewController>("Views/ForgotPasswordView"); } }
    public ViewController GameListViewController { get { return Resources.Load<ViewController>("Views/GameListView"); } }
    public ViewController GameSettingsViewController { get { return Resources.Load<ViewController>("Views/GameSettingsView"); } }
    public ViewController GameSetupHelpViewController { get { return Resources.Load<ViewController>("Views/GameSetupHelpView"); } }
    public ViewController HelpViewController { get { return Resources.Load<ViewController>("Views/HelpView"); } }
    public ViewController LoginHelpViewController { get { return Resources.Load<ViewController>("Views/LoginHelpView"); } }
    public ViewController LoginViewController { get { return Resources.Load<ViewController>("Views/LoginView"); } }
    public ViewController MatchSetupViewController { get { return Resources.Load<ViewController>("Views/MatchSetupView"); } }
    public ViewController MultiplayerMatchTypeSelectViewController { get { return Resources.Load<ViewController>("Views/MultiplayerMatchTypeSelectView"); } }
    public ViewController MultiplayerOpponentSelectViewController { get { return Resources.Load<ViewController>("Views/MultiplayerOpponentSelectView"); } }
    public ViewController NewGameViewController { get { return Resources.Load<ViewController>("Views/NewGameView"); } }
    public ViewController OpponentViewController { get { return Resources.Load<ViewController>("Views/OpponentView"); } }
    public ViewController PrepareVideoAdViewController { get { return Resources.Load<ViewController>("Views/PrepareVideoAdView"); } }
    public ViewController PreviousOpponentsViewController { get { return Resources.Load<ViewController>("Views/PreviousOpponentsView"); } }
    /// <summary>
    /// SearchUsersView and SearchUserView are distinct assets whose paths differ by one letter, so
    /// edits to either path must keep them apart.
    /// </summary>
    public ViewController SearchUsersViewController { get { return Resources.Load<ViewController>("Views/SearchUsersView"); } }
    public ViewController SearchUserViewController { get { return Resources.Load<ViewController>("Views/SearchUserView"); } }
    public ViewController SignUpViewController { get { return Resources.Load<ViewController>("Views/SignUpView"); } }
    public ViewController SinglePlayerBlitzOpponentSelectViewController { get { return Resources.Load<ViewController>("Views/SinglePlayerBlitzOpponentSelectView"); } }
    public ViewController SinglePlayerMatchTypeSelectViewController { get { return Resources.Load<ViewController>("Views/SinglePlayerMatchTypeSelectView"); } }
    public ViewController StatsViewController { get { return Resources.Load<ViewController>("Views/StatsView"); } }
    /// <summary>
    /// Uses the same per-read platform switch as the account settings entry: Web loads
    /// Views/WebWelcomeView, and any other platform loads Views/WelcomeView.
    /// </summary>
    public ViewController WelcomeViewController { get {
        string resourcePath = Global.Platform == Platform.Web ? "Views/WebWelcomeView" : "Views/WelcomeView";
        return Resources.Load<ViewController>(resourcePath);
    } }
}
