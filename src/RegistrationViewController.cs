/*
 * Shared base for the welcome, login and signup screens. The Facebook button runs
 * LoginWithFacebook, which sets the login behavior, signs in with Facebook and routes the result
 * to HandleFacebookLogin or HandleFacebookSignup. Both are virtual so subclasses can insert a
 * confirmation first. The email handler clears any Facebook login, and subclasses call it before
 * pushing their own screen.
 */
using UnityEngine;

public abstract class RegistrationViewController : ViewController 
{
	public Button FacebookButton;
	public Button EmailButton;

	public virtual void Start()
	{
		FacebookButton.OnTap += HandleFacebook;
		EmailButton.OnTap    += HandleEmail;
	}

	#region UI Button Handlers
	private void HandleFacebook(Button button) 
	{ 
		LoginWithFacebook(FacebookManager.LoginBehaviorType.WithFallbackToWebView);
	}
	#endregion

	#region Facebook
	protected void LoginWithFacebook(FacebookManager.LoginBehaviorType loginBehavior)
	{
		// The behavior is set on FacebookManager before the login call so that call uses it.
		FacebookManager.LoginBehavior = loginBehavior;
		
		Successometer.Instance.Show("Loading...");

		Session.Instance.LoginToLanroRiaWithFacebook(
			delegate(ModelResponse response, bool wasCancelled, FacebookAuthStatus authStatus)
			{
				if (response.IsSuccess)
				{
					// The loader is hidden before either handler runs, because both may show an
					// alert or push a screen.
					Successometer.Instance.Hide();

					if (authStatus == FacebookAuthStatus.OK)
					{
						HandleFacebookLogin();
					}
					else // authStatus == FacebookAuthStatus.NoUserForFacebookID
					{
						HandleFacebookSignup();
					}
				}
				else if (wasCancelled)
				{
					Successometer.Instance.Hide();
				}
				else if (response.IsFail)
				{
					Successometer.Instance.FailAndHide();
				}
			}
		);
	}

	protected virtual void HandleFacebookLogin()
	{
		AnalyticsManager.Instance.TrackEvent(
			AnalyticsKey.Login,
			new string[2] { AnalyticsKey.AuthType, AnalyticsKey.AuthTypeFacebook }
		);

		ResetTo(
			RootView.Instance.AppNavController.GameListViewController,
			true,
			TransitionStyle.SlideFromRight
		);
	}

	protected virtual void HandleFacebookSignup()
	{
		// The Facebook ID is copied onto the local user before the username screen is pushed.
		LocalUser.Instance.facebookID 
		= LocalFacebookUser.Instance.ID;

		AnalyticsManager.Instance.TrackEvent(
			AnalyticsKey.SignUp,
			new string[2] { AnalyticsKey.AuthType, AnalyticsKey.AuthTypeFacebook }
		);

		Push(RootView.Instance.AppNavController.CreateUsernameViewController);
	}

	protected virtual void HandleEmail(Button button)
	{
		DeleteFacebookLoginID();
	}

	/// <summary>
	/// Used by the email path and by declined Facebook prompts in subclasses to drop the Facebook
	/// identity, both locally and in the Facebook session.
	/// </summary>
	protected void DeleteFacebookLoginID()
	{
		LocalUser.Instance.facebookID = null;
		Session.Instance.FacebookSession.WillLogOut();
	}
	#endregion
}
