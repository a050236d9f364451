/*
 * Login flavour of the registration screen. The email button clears any Facebook login before
 * pushing email login, and the help button pushes the help screen. A Facebook login that finds no
 * account asks before continuing into signup.
 */
using UnityEngine;

public class LoginViewController : RegistrationViewController	
{
	public Button HelpButton;

	public override void Start()
	{
		base.Start();

		HelpButton.OnTap += HandleHelp;
	}

	#region RegistrationViewController Overrides
	protected override void HandleEmail(Button button)
	{
		base.HandleEmail(button);

		Push(RootView.Instance.AppNavController.EmailLoginViewController);
	}

	protected virtual void HandleHelp(Button button)
	{
		Push(RootView.Instance.AppNavController.LoginHelpViewController);
	}

	protected override void HandleFacebookSignup()
	{
		Alert.OnPress alertDelegate 
		= delegate(int buttonIndex)
		{
			// Index 1 continues into the base signup flow; any other index drops the Facebook
			// identity obtained by the login.
			if (buttonIndex == 1)
			{
				base.HandleFacebookSignup();
			}
			else
			// reset
			{
				DeleteFacebookLoginID();
			}
		};

		Alert.Instance.Show(
			"Facebook Signup",
			"There is no Domino! account for this Facebook account. Would you like to sign up now?",
			"Cancel",
			"Yes",
			alertDelegate
		);
	}
	#endregion
}
