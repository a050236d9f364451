/*
 * Screen for changing or resetting the password of an account that has an email and a password.
 * Submit checks both fields, verifies the old password with the server, and sends the new one only
 * on an OK auth status, going back two seconds after success. Forgot Password asks for
 * confirmation and then requests a reset for the stored email. Successometer shows loading,
 * success, timeout or failure throughout.
 */
using UnityEngine;

public class ChangePasswordViewController : ViewController {
	
	public TextInput OldPasswordInput;
	public TextInput NewPasswordInput;
	public Button SubmitButton;
	public Button ForgotPasswordButton;
	
	void Start () {
		SubmitButton.OnTap += HandleSubmit;
		ForgotPasswordButton.OnTap += HandleForgotPassword;
	}

	public void HandleSubmit(Button button) 
	{
		// Accounts without an email or a password get no response and no alert.
		if (string.IsNullOrEmpty(LocalUser.Instance.email) || !LocalUser.Instance.hasPassword) {
			return;
		}

		if (!ValidateOldPassword() || !ValidateNewPassword()) {
			return;
		}
		
		Successometer.Instance.Show("Loading...");
		
		// The old password is placed on LocalUser before AuthCredentials, so it is what gets
		// verified; it is replaced with the new one only after an OK status.
		LocalUser.Instance.password = OldPasswordInput.Text;
		LocalUser.Instance.AuthCredentials(delegate(ModelResponse response, EmailAuthStatus authCode) {
			if (response.IsSuccess) {
				// A successful request can still carry a non-OK auth status, which ends in the
				// failure display with no password change.
				if (authCode == EmailAuthStatus.OK) {
					LocalUser.Instance.password = NewPasswordInput.Text;
					LocalUser.Instance.ChangePassword(delegate(ModelResponse passwordResponse) {
						if (passwordResponse.IsSuccess) {
							Successometer.Instance.SucceedAndHide("Password Changed");
							DelayedLambda(2.0f, delegate {
								Back();
							});
						} else if (passwordResponse.IsTimeout) {
							Successometer.Instance.TimeoutAndHide();
						} else {
							Successometer.Instance.FailAndHide();
						}
					});
				} else {
					Successometer.Instance.FailAndHide();
				}
			} else if (response.IsTimeout) {
				Successometer.Instance.TimeoutAndHide();
			} else {
				Successometer.Instance.FailAndHide();
			}
		});
	}
	
	public void HandleForgotPassword(Button button)
	{
		if (string.IsNullOrEmpty(LocalUser.Instance.email) || !LocalUser.Instance.hasPassword) {
			return;
		}
		Alert.Instance.Show("Reset Password?", "Would you like us to send a new password to your email?", "Cancel", "OK", delegate(int buttonIndex) {
			if (buttonIndex == 1) {
				ForgotPassword();
			}
		}, false);
	}
	
	private void ForgotPassword() 
	{
		Successometer.Instance.Show("Loading...");
		
		
		LocalUser.Instance.ResetPassword(LocalUser.Instance.email, delegate(ModelResponse response) {
			if (response.IsSuccess) {
				Successometer.Instance.Hide();
				// The loader is hidden first, and the success alert follows 0.8 seconds later;
				// after it is dismissed, the screen goes back 1 second later.
				DelayedLambda(0.8f, delegate {
					Alert.Instance.Show("Success!", "A new password will be mailed to your email", delegate(int index) {
						DelayedLambda(1.0f, delegate {
							Back();
						});
					}, false);
				});
				
			} else if (response.IsTimeout) {
				Successometer.Instance.TimeoutAndHide();
			} else {
				Successometer.Instance.FailAndHide();
			}
		});
	}

	private bool ValidateOldPassword() 
	{
		if (string.IsNullOrEmpty(OldPasswordInput.Text)) {
			Alert.Instance.Show("No Password", "Please enter your current password", "OK", delegate(int index) {
			}, false);
			return false;
		}
		return true;
	}

	private bool ValidateNewPassword() 
	{
		if (string.IsNullOrEmpty(NewPasswordInput.Text)) {
			Alert.Instance.Show("No Password", "Please enter a new password", "OK", delegate(int index) {
			}, false);
			return false;
		}
		
		// For example, a 5-character entry is rejected and a 6-character one passes.
		if (NewPasswordInput.Text.Length < 6) {
			Alert.Instance.Show("Password Too Short", "Password must be at least 6 characters", "OK", delegate(int index) {
			}, false);
			return false;
		}
		
		return true;
	}
}
