/*
 * Looks up an account by the username the user typed and tells them how to sign in: through
 * Facebook, with a partly hidden email reminder, or by contacting support. HandleFindLoginEmail
 * checks and trims the input, FindLoginEmail fetches a User built from that username, and
 * HandleUsernameSearchResult branches on the fetched fields. Facebook-linked accounts get prompts
 * whose index-1 button runs ConnectToFacebook. That method logs in and either resets to the game
 * list or pushes username creation. The username text input is the one piece of state these steps
 * share.
 */
using UnityEngine;
using System.Collections.Generic;

public class ForgotLoginViewController : ViewController
{
	public TextInput usernameInput;
	public Button findLoginEmailButton;

	public void Start()
	{
		findLoginEmailButton.OnTap += HandleFindLoginEmail;
	}

	#region Login Email Search
	public void HandleFindLoginEmail(Button button)
	{
		// Only a null or empty field is rejected here; a whitespace-only entry passes and is
		// searched as an empty username after the trim below.
		if (string.IsNullOrEmpty(usernameInput.Text))
		{
			// An empty handler makes dismissing the alert do nothing beyond closing it.
			Alert.OnPress alertDelegate 
			= delegate(int index) {
			};

			Alert.Instance.Show(
				"Username Required",
				"In order to find your account, you must enter your username. Please enter your username and try again.",
				"OK",
				alertDelegate
			);
		}
		else
		{
			AnalyticsManager.Instance.TrackEvent(AnalyticsKey.RecoverLogin);
			// The trimmed text is written back to the input because FindLoginEmail reads the
			// username from the field, not from a parameter.
			usernameInput.Text = usernameInput.Text.Trim();
			FindLoginEmail();
		}
	}

	private void FindLoginEmail()
	{
		Successometer.Instance.Show("Loading...");

		Dictionary<string, object> attrs 
		= new Dictionary<string, object> {
			{"username", usernameInput.Text}
		};

		// The temporary User holds only the username; the callback ignores the response status and
		// judges the result solely by the fields the fetch left on findUser.
		User findUser	= new User(attrs);

		findUser.FetchByUsername(delegate(ModelResponse response)
        {
			HandleUsernameSearchResult(findUser);
        });
	}

	private void HandleUsernameSearchResult(User user)
	{
		// A Facebook ID takes precedence: an account with both a Facebook ID and an email always
		// goes down the Facebook path, and reaches the email path only when it has no Facebook ID.
		if (!string.IsNullOrEmpty(user.facebookID))
		{
			HandleFacebookAuthedUser(user);
		}
		else if (!string.IsNullOrEmpty(user.email))
		{
			HandleEmailAuthedUser(user);
		}
		else
		{
			Alert.OnPress alertDelegate 
			= delegate(int index) {
			};

			Alert.Instance.Show(
				"Username Not Found",
				"Sorry, we couldn\u2019t find that username.",
				alertDelegate
			);
		}
	}

	private void HandleFacebookAuthedUser(User user)
	{
		// hasPassword marks an account that can sign in both ways, so the user gets an email
		// reminder alongside the Facebook option.
		if (user.hasPassword)
		{
			HandleDoubleAuthedUser(user.email);
		}
		else
		{
			PromptToLoginToFacebook();
		}
	}

	private void HandleDoubleAuthedUser(string email)
	{
		// An invalid stored email is never masked or shown; the user is only told to log in with
		// Facebook and fix it.
		if (RegexHelper.IsValidEmail(email))
		{
			PromptToLoginToFacebookWithUsernameMessage(GetMaskedEmail(email));
		}
		else
		{
			PromptToLoginToFacebookWithInvalidUsernameMessage();
		}
	}

	private void PromptToLoginToFacebookWithUsernameMessage(string maskedEmail)
	{
		Alert.OnPress alertDelegate 
		= delegate(int index)
		{
			// Only index 1 starts the Facebook connection; any other index just closes the alert.
			if (index == 1)
			{
				ConnectToFacebook();
			}
		};

		Alert.Instance.Show(
			"Found It!",
			string.Format(
				"For privacy reasons, we can\u2019t show your entire email, but here is a reminder: {0}. You can also login with Facebook.",
				maskedEmail
			),
			"Ok",
			"Facebook",
			alertDelegate
		);
	}

	private void PromptToLoginToFacebookWithInvalidUsernameMessage()
	{
		Alert.OnPress alertDelegate 
		= delegate(int index)
		{
			if (index == 1)
			{
				ConnectToFacebook();
			}
		};

		Alert.Instance.Show(
			"Found It!",
			"Your account is connected to Facebook, but you have an invalid email. Please log in with Facebook and enter a valid email.",
			"Ok",
			"Facebook",
			alertDelegate
		);
	}

	private void PromptToLoginToFacebook()
	{
		Alert.OnPress alertDelegate 
		= delegate(int index)
		{
			if (index == 1)
			{
				ConnectToFacebook();
			}
		};

		Alert.Instance.Show(
			"Found It!",
			"You can log in to your account with Facebook. Tap Login to proceed.",
			"Cancel",
			"Login",
			alertDelegate
		);
	}

	private void ConnectToFacebook()
	{
		Successometer.Instance.Show("Loading...");

		// Success with OK status resets the stack to the game list. Success with any other status
		// follows the signup path, and cancellation only hides the loader.
		Session.Instance.LoginToLanroRiaWithFacebook(
			delegate(ModelResponse response, bool wasCancelled, FacebookAuthStatus authStatus)
			{
				if (response.IsSuccess)
				{
					// Any auth status other than OK is handled as a new signup that still needs
					// a username.
					if (authStatus == FacebookAuthStatus.OK)
					{
						Successometer.Instance.Hide();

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
					else
					{
						Successometer.Instance.Hide();

						AnalyticsManager.Instance.TrackEvent(
							AnalyticsKey.SignUp,
							new string[2] { AnalyticsKey.AuthType, AnalyticsKey.AuthTypeFacebook }
						);

						LocalUser.Instance.facebookID
						= LocalFacebookUser.Instance.ID;

						Push(RootView.Instance.AppNavController.CreateUsernameViewController);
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

	private void HandleEmailAuthedUser(User user)
	{
		// A valid email gets the masked reminder; an invalid one offers support instead of a
		// partial address.
		if (RegexHelper.IsValidEmail(user.email))
		{
			PromptEmailFound(user.email);
		}
		else
		{
			PromptToContactSupport();
		}
	}

	private void PromptEmailFound(string email)
	{
		string maskedEmail = GetMaskedEmail(email);

		Alert.OnPress alertDelegate 
		= delegate(int index) {
		};

		Alert.Instance.Show(
			"Found It!",
			string.Format("For privacy reasons, we can\u2019t show your entire email, but here is a reminder: {0}", maskedEmail),
			alertDelegate
		);
	}

	private void PromptToContactSupport()
	{
		Alert.OnPress alertDelegate 
		= delegate(int index)
		{
			if (index == 1)
			{
				// The "Contact" choice opens the FAQ web page rather than any direct contact
				// channel.
				EtceteraWrapper.ShowWebPage(
					Global.FAQURL,
					false,
					false,
					"FAQ"
				);
			}
		};

		Alert.Instance.Show(
			"Invalid Email!",
			"Please contact support to resolve this issue.",
			"Cancel",
			"Contact",
			alertDelegate
		);
	}

	/// <summary>
	/// The masking rule lives entirely in MaskedEmailCreator; both reminder prompts go through this
	/// method.
	/// </summary>
	private string GetMaskedEmail(string email)
	{
		MaskedEmailCreator maskedEmailCreator
		= new MaskedEmailCreator(email);

		return maskedEmailCreator.GetMasked();
	}
	#endregion
}
