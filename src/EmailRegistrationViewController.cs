/*
 * Shared base for the email login and sign-up screens. It wires the submit button to the virtual
 * HandleSubmit, whose trim subclasses run first before validating. It also provides password
 * validation and a retry-or-back error alert.
 */
using UnityEngine;

public class EmailRegistrationViewController : ViewController
{
	public TextInput EmailInput;
	public TextInput PasswordInput;
	public Button SubmitButton;

	protected virtual void Start()
	{
		SubmitButton.OnTap += HandleSubmit;
	}

	public virtual void HandleSubmit(Button button)
	{
		if (EmailInput.Text == null) return;
		EmailInput.Text = EmailInput.Text.Trim();
	}
	
	protected bool ValidatePassword()
	{
		if (string.IsNullOrEmpty(PasswordInput.Text))
		{
			Alert.Instance.Show("No Password", "Please enter a password.", "OK", delegate(int index) { }, false);
			return false;
		}
		
		// Length counts UTF-16 characters: "abc12" (5) is rejected, "abc123" (6) passes.
		if (PasswordInput.Text.Length < 6)
		{
			Alert.Instance.Show("Password Too Short", "Password must be at least 6 characters.", "OK", delegate(int index) { }, false);
			return false;
		}

		if (Nomoji.HasEmoji(PasswordInput.Text))
		{
			Alert.Instance.Show("Bad Characters", "You've entered a symbol character (emoji) in your password that we don't currently allow.", "OK", delegate(int index) { }, false);
			return false;		
		}
		return true;	
	}
	
	public void AlertFailoverError()
	{
		Alert.Instance.Show("Sorry",
			"An error occured during registration. Please try again.",
			"Try Again", "Go Back", delegate(int index)
			{
				// Index 1 is the second label, "Go Back".
				if (index == 1)
				{
					Back();
				}
			}, false);
	}
	
}
