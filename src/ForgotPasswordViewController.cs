/*
 * Sends a new password to the entered email after the user confirms. HandleResetPassword rejects
 * an empty field, then shows a confirmation alert. Only index 1 logs analytics and calls
 * ResetPassword, which shows a loader and reports the server's answer.
 */
using UnityEngine;

public class ForgotPasswordViewController : ViewController
{
	public TextInput emailInput;
	public Button resetPasswordButton;

	public void Start()
	{
		resetPasswordButton.OnTap += HandleResetPassword;
	}

	#region Password Reset
	public void HandleResetPassword(Button button)
	{
		if (string.IsNullOrEmpty(emailInput.Text))
		{
			Alert.OnPress alertDelegate 
			= delegate(int index) {
			};

			Alert.Instance.Show(
				"Email Required",
				"To reset your password, please enter the email you use to sign in.",
				"OK",
				alertDelegate
			);
		}
		else
		{
			Alert.OnPress alertDelegate 
			= delegate(int buttonIndex)
			{
				if (buttonIndex == 1)
				{
					AnalyticsManager.Instance.TrackEvent(AnalyticsKey.RecoverPassword);
					ResetPassword();
				}
			};

			Alert.Instance.Show(
				"Reset Password?",
				"A new password will be sent to the email provided.",
				"Cancel",
				"OK",
				alertDelegate
			);
		}
	}

	private void ResetPassword()
	{
		Successometer.Instance.Show("Loading...");
		
		// The email is passed untrimmed, exactly as typed.
		LocalUser.Instance.ResetPassword(
			emailInput.Text,
			delegate(ModelResponse response)
			{
				if (response.IsSuccess)
				{
					Successometer.Instance.Hide();

					DelayedLambda(0.8f, () =>
					{
						Alert.OnPress alertDelegate 
						= delegate(int index) {
						};

						// The address is read from the field when the delayed alert fires, 0.8
						// seconds after the response, not when the request was sent.
						Alert.Instance.Show(
							"Success!",
							string.Format("A new password has been sent to {0}.", emailInput.Text),
							alertDelegate
						);
					});
				}
				else if (response.IsTimeout)
				{
					// A timeout is reported by the loader alone. Every other non-success response
					// shows the "can't find an account" alert, whatever the cause.
					Successometer.Instance.TimeoutAndHide();
				}
				else
				{
					Successometer.Instance.Hide();

					DelayedLambda(0.8f, () =>
					{
						Alert.OnPress alertDelegate 
						= delegate(int index) {
						};

						Alert.Instance.Show(
							"Failed",
							"We can't find an account with that email.",
							alertDelegate
						);
					});
				}
			}
		);
	}
	#endregion
}
