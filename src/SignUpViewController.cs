using UnityEngine;

/// <summary>
/// Signup flavour of the registration screen. The email button clears Facebook and pushes email
/// signup, and the login button pushes the login screen. A Facebook login that finds an existing
/// account asks before logging in.
/// </summary>
public class SignUpViewController : RegistrationViewController 
{
	public Button LoginButton;

	public override void Start()
	{
		base.Start();

		LoginButton.OnTap  += HandleLogin;
	}

	#region RegistrationViewController Overrides
	protected override void HandleEmail(Button button)
	{
		base.HandleEmail(button);

		Push(RootView.Instance.AppNavController.EmailSignUpViewController);
	}

	protected virtual void HandleLogin(Button button) 
	{ 
		Push(RootView.Instance.AppNavController.LoginViewController);
	}

	protected override void HandleFacebookLogin()
	{
		Alert.OnPress alertDelegate 
		= delegate(int buttonIndex)
		{
			// Index 1 proceeds with the base login; any other index drops the Facebook identity
			// instead.
			if (buttonIndex == 1)
			{
				base.HandleFacebookLogin();
			}
			else
			// reset
			{
				DeleteFacebookLoginID();
			}
		};

		Alert.Instance.Show(
			"Facebook Login",
			"There is already a Domino! account for this Facebook account. Would you like to login?",
			"Cancel",
			"Yes",
			alertDelegate
		);
	}
	#endregion
}
