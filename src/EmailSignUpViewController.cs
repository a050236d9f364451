/*
 * Email sign-up screen. After the base trim and validation, it calls LoginToLanroRiaWithEmail and
 * uses the auth code to decide whether the email is new. NoPlayerForEmail leads to a confirmation
 * alert; on Confirm it stores email and password on LocalUser and pushes
 * CreateUsernameViewController. OK means the credentials already match an account, so the user is
 * offered to log in. A bad password or password-less account means the email is taken.
 */
using UnityEngine;

public class EmailSignUpViewController : EmailRegistrationViewController
{
	public Button LoginButton;

	protected override void Start()
	{
		base.Start();
		LoginButton.OnTap += HandleLogin;
	}
	
	public override void HandleSubmit(Button button)
	{
		base.HandleSubmit(button);
		if (!ValidateEmailAndPassword()) return;

		Successometer.Instance.Show("Loading...");

		Session.Instance.LoginToLanroRiaWithEmail(
			EmailInput.Text,
			PasswordInput.Text,
		(response, authCode) =>
		{
			if (response.IsSuccess)
			{
				if (authCode == EmailAuthStatus.OK)
				{
					Successometer.Instance.Hide();
					// The loader is hidden before the alert so the two do not overlap.
					ExistingUsernamePassword();
				}
				else if (authCode == EmailAuthStatus.NoPlayerForEmail)
				{
					Successometer.Instance.Hide();
					CreateAccount();
				}
				else if (authCode == EmailAuthStatus.BadPasswordForEmail || authCode == EmailAuthStatus.NoPasswordSet)
				{     
					Successometer.Instance.Hide();
					Alert.Instance.Show("Whoops", "Someone is already using this email address.",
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

	private void ExistingUsernamePassword()
	{
		Alert.Instance.Show("Login?",
			"You've provided the email and password for an existing account. Would you like to login?",
			"No, thanks", "Login", delegate(int index)
			{
				// Index 1 is "Login". Accepting needs no further login call and just resets to the
				// game list after 0.6 seconds.
				if (index == 1)
				{
					AnalyticsManager.Instance.TrackEvent(AnalyticsKey.Login, AnalyticsKey.AuthType, AnalyticsKey.AuthTypeEmail);
					DelayedLambda(0.6f, delegate()
					{
						ResetTo(RootView.Instance.AppNavController.GameListViewController, true,
							TransitionStyle.SlideFromRight);
					});
				}
				else
				{
					// Declining ends the session with LogOut rather than leaving the matched
					// account signed in.
					Session.Instance.LogOut();
				}
			}, false);
	}
	
	private void CreateAccount()
	{
		// The 0.6 second delay lets the loader finish hiding before the confirmation alert
		// appears.
		DelayedLambda(0.6f, delegate ()
		{
			// The entered email is the alert's body so the user can check it; index 1 is
			// "Confirm".
			Alert.Instance.Show("Confirm Email", EmailInput.Text, "Cancel", "Confirm", delegate(int index)
				{
					if (index == 1)
					{
						// Credentials are stored on LocalUser, not sent here; the next screen
						// passes only the username to SignUp.
						LocalUser.Instance.email = EmailInput.Text;
						LocalUser.Instance.password = PasswordInput.Text;

						AnalyticsManager.Instance.TrackEvent(AnalyticsKey.SignUp, AnalyticsKey.AuthType, AnalyticsKey.AuthTypeEmail);
						Push(RootView.Instance.AppNavController.CreateUsernameViewController);
					}
				}, false);
		});
	}
	
	private void HandleLogin(Button button)
	{
		Push(RootView.Instance.AppNavController.LoginViewController);
	}

	private bool ValidateEmailAndPassword()
	{
		if (ValidateEmail() && ValidatePassword())
		{
			return true;	
		}

		return false;
	}

	private bool ValidateEmail()
	{
		if (string.IsNullOrEmpty(EmailInput.Text))
		{
			Alert.Instance.Show("Oops", "Please enter an email address.", "OK", delegate(int index) { }, false);
			return false;
		}

		// A format check comes before the emoji check; unlike login, a bare username is not
		// accepted here.
		if (!RegexHelper.IsValidEmail(EmailInput.Text))
		{
			Alert.Instance.Show("Invalid Email", "Please enter a valid email address.", "OK", delegate(int index) { }, false);
			return false;
		}

		if (Nomoji.HasEmoji(EmailInput.Text))
		{
			Alert.Instance.Show("Bad Characters", "You've entered a symbol character (emoji) in your email that we don't currently allow.", "OK", delegate(int index) { }, false);
			return false;
		}

		return true;
	}
}
