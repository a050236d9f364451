/// <summary>
/// Login screen that accepts an email or username, built on EmailRegistrationViewController.
/// HandleSubmit runs the base trim, validates both fields, then calls
/// LoginToLanroRiaWithCredentials and branches first on the response and then on the
/// EmailAuthStatus code. OK tracks a login and, on mobile, goes straight to the game list. On other
/// platforms it first saves the Facebook ID, if any, onto the local user. Unknown or Facebook-only
/// accounts get a Try Again / Go Back alert, a bad password fails the loader, and any other code
/// shows the base retry alert.
/// </summary>
public class EmailLoginViewController : EmailRegistrationViewController 
{
	public Button HelpButton;
	public Button SignUpButton;

	protected override void Start()
	{
		base.Start();
		
		HelpButton.OnTap += HandleHelp;
		SignUpButton.OnTap += HandleSignUp;
	}

	public void HandleHelp(Button button)
	{
		Push(RootView.Instance.AppNavController.LoginHelpViewController);
	}
	
	public void HandleSignUp(Button button)
	{
		Push(RootView.Instance.AppNavController.SignUpViewController);
	}
	
	public override void HandleSubmit(Button button)
	{
		base.HandleSubmit(button);
		// If the text was null, the base call returns without trimming and ValidateEmailUsername
		// then rejects it as empty.
		if (!ValidateCredentials()) return;

		Successometer.Instance.Show("Loading...");

		Session.Instance.LoginToLanroRiaWithCredentials(
			EmailInput.Text,
			PasswordInput.Text,
			(response, authCode) =>
			{
				if (response.IsSuccess)
				{
					if (authCode == EmailAuthStatus.OK)
					{
						AnalyticsManager.Instance.TrackEvent(AnalyticsKey.Login, AnalyticsKey.AuthType, AnalyticsKey.AuthTypeEmail);
						if (Global.Platform == Platform.Mobile)
						{
							LoginSuccessCompletion();	
						}
						else
						{
							WebAppAttachFacebookToUser();
						}
					}
					else if (authCode == EmailAuthStatus.NoPlayerForEmailOrUsername)
					{
						Successometer.Instance.Hide();
						Alert.Instance.Show("No Player Found", "There's no account for this email/username.",
							"Try Again", "Go Back", delegate(int index)
							{
								// Index 1 is the second label, "Go Back". Index 0, "Try Again",
								// only closes the alert.
								if (index == 1)
								{
									Back();
								}
							}, false);
					}
					else if (authCode == EmailAuthStatus.BadPasswordForEmail)
					{     
						Successometer.Instance.FailAndHide("Invalid Password");
					}
					else if (authCode == EmailAuthStatus.NoPasswordSet)
					{     
						Successometer.Instance.Hide();
						Alert.Instance.Show("No Password", "This email belongs to a user who uses Facebook to log in. Go back and log in with Facebook?",
							"Try Again", "Go Back", delegate(int index)
							{
								if (index == 1)
								{
									Back();
								}
							}, false);
					}
					else
					{
						Successometer.Instance.Hide();
						AlertFailoverError();	
					}
				}
				else if (response.IsTimeout)
				{
					Successometer.Instance.TimeoutAndHide();
				}
				else
				{
					Successometer.Instance.FailAndHide();
				}
			});
	}

	private void LoginSuccessCompletion()
	{
		Successometer.Instance.Hide();
		// Same 0.6 second hide-then-reset sequence as after username creation.
		DelayedLambda(0.6f, delegate()
		{ 	
			ResetTo(RootView.Instance.AppNavController.GameListViewController, true, TransitionStyle.SlideFromRight);	
		});
	}

	private void WebAppAttachFacebookToUser()
	{
		// The init callback's flag is not checked; the flow depends only on whether a Facebook ID
		// is present. Completion waits for Update but ignores its result.
		FacebookManager.Init(delegate (bool inited) {
			if (string.IsNullOrEmpty(LocalFacebookUser.Instance.ID))
			{
				LoginSuccessCompletion();
				return;
			}
			LocalUser.Instance.facebookID = LocalFacebookUser.Instance.ID;

			LocalUser.Instance.Update((ModelResponse response) =>
			{
				 LoginSuccessCompletion();
			});
		});
	}
	
	private bool ValidateCredentials()
	{
		// The && short-circuits, so only one alert appears and the password is not checked while
		// the identifier is invalid.
		if (ValidateEmailUsername() && ValidatePassword())
		{
			return true;
		}

		return false;
	}

	private bool ValidateEmailUsername()
	{
		if (string.IsNullOrEmpty(EmailInput.Text))
		{
			Alert.Instance.Show("Oops", "Please enter a username or email address.", "OK", delegate(int index) { }, false);
			return false;
		}

		// No email format check here, because a plain username is also accepted.
		if (Nomoji.HasEmoji(EmailInput.Text))
		{
			Alert.Instance.Show("Bad Characters", "You've entered a symbol character (emoji) in your email that we don't currently allow.", "OK", delegate(int index) { }, false);
			return false;
		}

		return true;
	}
}
