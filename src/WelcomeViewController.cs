/*
 * First screen: play now as a guest in a tutorial, sign up, log in or read the terms. On mobile,
 * Start resumes an unfinished Facebook login by re-initialising Facebook and calling
 * LoginWithFacebook. Appear and disappear switch the navigation bar's logo mode and restore it.
 * Desktop signup runs ConnectToFacebookHelper instead of pushing a screen, and desktop login goes
 * straight to email login.
 */
using UnityEngine;

public class WelcomeViewController : RegistrationViewController 
{
    public Button PlayNowButton;
	public Button SignupButton;
	public Button LoginButton;
	public Button TOSButton;

	/// <summary>
	/// This override does not call base.Start, so the inherited Facebook and email buttons get no
	/// tap handlers here; each own button is optional and wired only if assigned.
	/// </summary>
	public override void Start()
	{
        if (PlayNowButton != null)
        {
            PlayNowButton.OnTap += HandlePlayNow;
        }

		if (SignupButton != null)
		{
			SignupButton.OnTap  += HandleSignup;
		}

		if (LoginButton != null)
		{
			LoginButton.OnTap   += HandleLogin;
		}

		if (TOSButton != null)
		{
			TOSButton.OnTap     += HandleTOS;
		}

		if (Global.Platform == Platform.Mobile)
		{
			CheckForCompleteFacebookLogin();
		}
	}

	#region View Management
	public override void ViewWillAppear()
	{
		base.ViewWillAppear();
		
		AppNavBar mainNavBar = NavBar as AppNavBar;
		
		if (mainNavBar != null)
		{
			mainNavBar.SetLogoMode(AppNavBar.LogoMode.Melvenex);
		}
	}
	
	public override void ViewDidDisappear() 
	{
		AppNavBar mainNavBar = NavBar as AppNavBar;
		
		if (mainNavBar != null)
		{
			// The logo is switched back before the base runs its own disappear handling.
			mainNavBar.SetLogoMode(AppNavBar.LogoMode.Domino);
		}
		
		base.ViewDidDisappear();
	}

	#region FB.Init Restart
	private void CheckForCompleteFacebookLogin()
	{
		// are we still trying to login?
		if (!FacebookManager.IsLoggingIn)
		{
			return;
		}
		
		// try init again
		FacebookManager.Init(
			delegate(bool success) 
			{ 
				if (!success)
				{
					return;
				}
				
				// A session not yet logged in forces the web view; a logged-in one may use the
				// system account. A failed init leaves the screen as it is.
				if (!FacebookManager.IsLoggedIn())
				{
					LoginWithFacebook(FacebookManager.LoginBehaviorType.ForcingWebView);
				}
				else
				{
					LoginWithFacebook(FacebookManager.LoginBehaviorType.UseSystemAccountIfPresent);
				}
			}
		);
	}
	#endregion
	#endregion
	
	#region ViewController Overrides 
    public override void SetNavBarButtons()
	{
		// left
		NavBar.LeftButtonMode 
		= global::NavBar.LeftButtonModeType.None;

		// right
		NavBar.RightButtonMode 
		= RightButtonMode;
	}
	#endregion

	#region UI Button Handlers
    private void HandlePlayNow(Button button)
    {
		AnalyticsManager.Instance.TrackEvent(AnalyticsKey.WelcomePlayNow);
		
		// Guest play starts without any Facebook identity. The prompt flag set next is switched
		// off again after username creation on web.
		DeleteFacebookLoginID();

		LocalUser.Instance.ShouldShowAccountValuePrompt = true;
		TutorialMatch tutorialMatch = new TutorialMatch();
        GameController.Instance.ShowGame(tutorialMatch);
    }

	private void HandleTOS(Button button)
	{
		EtceteraWrapper.ShowWebPage(
			"https://static.example/legal/tos.html",
			false,
			false,
			"Privacy and Terms"
		);
	}

	private void HandleSignup(Button button)
	{
		AnalyticsManager.Instance.TrackEvent(AnalyticsKey.WelcomeSignUp);
		
		// Mobile pushes the signup screen; every other platform starts the Facebook registration
		// helper directly.
		if (Global.Platform == Platform.Mobile)
		{
			Push(RootView.Instance.AppNavController.SignUpViewController);
		}
		else // we're on desktop, automatically fire off the Login through FB logic
		{
			ConnectToFacebookHelper connectHelper 
			= new ConnectToFacebookHelper();
			
			connectHelper.Register();
		}
	}

	private void HandleLogin(Button button)
	{
		AnalyticsManager.Instance.TrackEvent(AnalyticsKey.WelcomeLogin);
		
		ViewController login = null;

		if (Global.Platform == Platform.Mobile)
		{
			login = RootView.Instance.AppNavController.LoginViewController;
		}
		else
		{
			login = RootView.Instance.AppNavController.EmailLoginViewController;
		}

		Push(login);
	}
	#endregion
}
