/*
 * Lets a new user pick a username and finish signing up. HandleSubmit trims and validates the
 * input, then asks the server for a user with that name. Session.SignUp is called only when that
 * lookup succeeds without finding one. A successful sign-up records an analytics event, copies the
 * Facebook email onto the local user on web, and after a short delay resets navigation to the game
 * list. Successometer shows progress, and each server branch hides it or marks it failed.
 */
using UnityEngine;
using System;

public class CreateUsernameViewController : ViewController 
{
	public TextInput UsernameInput;
	public Button SubmitButton;
	
	public virtual void Start()
	{
		// Subscribed once in Start, so every tap of the submit button runs HandleSubmit.
		SubmitButton.OnTap += HandleSubmit;
	}

	public override void ViewWillAppear()
	{
		base.ViewWillAppear();
		// Removing the nav bar's left button, together with ShouldGoBack returning false, keeps
		// the user on this screen instead of backing out mid sign-up.
		RootView.Instance.AppNavController.NavBar.LeftButtonMode = global::NavBar.LeftButtonModeType.None;
	}

	public override bool ShouldGoBack()
	{
		return false;
	}
	
	public void HandleSubmit(Button button)
	{
		// Trimming first means input like "   " becomes empty and is rejected by ValidateUsername.
		if (UsernameInput.Text != null)
		{
			UsernameInput.Text = UsernameInput.Text.Trim();
		}
		
		if (!ValidateUsername()) return;
		
		Successometer.Instance.Show("Loading...");

		// A throwaway User that carries only the name; FetchByUsername fills in its fields when a
		// match exists.
		User usernameUser = new User {username = UsernameInput.Text};

		usernameUser.FetchByUsername((ModelResponse response) =>
		{
			// A successful lookup that yields a UUID means the name belongs to someone. A
			// successful lookup without one falls through to the final else and counts as free.
			if (response.IsSuccess && usernameUser.HasUUID)
			{
				Successometer.Instance.FailAndHide("Username Taken");
			}
			else if (response.IsTimeout)
			{
				Successometer.Instance.TimeoutAndHide();
			}
			else if (response.IsFail)
			{
				Successometer.Instance.FailAndHide();
			}
			else
			{
				// Reached when the lookup succeeded but found no user with this name.
				Session.Instance.SignUp(usernameUser.username, (ModelResponse signUpResponse) =>
				{
					if (signUpResponse.IsSuccess)
					{
						AnalyticsManager.Instance.TrackEvent(AnalyticsKey.AccountCreated);
						// Only the web build attaches the Facebook email. It starts its Update
						// without waiting for it, then completes.
						if (Global.Platform == Platform.Web)
						{
							AttachEmailToUser();
						}
						CreateUsernameCompletion();
					}
					else if (signUpResponse.IsTimeout)
					{
						Successometer.Instance.TimeoutAndHide();
					}
					else
					{
						Successometer.Instance.FailAndHide();
					}
				});
			}
		});
	}

	private void AttachEmailToUser()
	{
		if (String.IsNullOrEmpty(LocalFacebookUser.Instance.Email))
		{
			return;
		}
		LocalUser.Instance.email = LocalFacebookUser.Instance.Email;
		// The empty callback ignores the save's result, so a failed update does not stop
		// completion.
		LocalUser.Instance.Update((ModelResponse response) =>	{	});
	}
	
	public virtual void CreateUsernameCompletion()
	{
		Successometer.Instance.Hide();
		// Hide the loader, then wait 0.6 seconds before resetting the navigation stack to the game
		// list.
		DelayedLambda(0.6f, delegate()
		{ 	
			ResetTo(RootView.Instance.AppNavController.GameListViewController, true, TransitionStyle.SlideFromRight);	
		});
	}

	private bool ValidateUsername()
	{
		if (string.IsNullOrEmpty(UsernameInput.Text))
		{
			// The empty delegate means dismissing the alert does nothing beyond closing it.
			Alert.Instance.Show("Invalid Username", "Please enter a valid username", "OK", delegate(int index) { }, false);
			return false;	
		}

		if (Nomoji.HasEmoji(UsernameInput.Text))
		{
			Alert.Instance.Show("Invalid Username", "You've entered a symbol character (emoji) that we don't currently allow.", "OK", delegate(int index) { }, false);
			return false;	
		}
		
		return true;
	}

	/// <summary>
	/// HandleSuggestedUsername handles the reply and, on success, writes the server's suggestion
	/// into the input.
	/// </summary>
	protected void GetSuggestedUsernameFromServer()
	{
		Successometer.Instance.Show();
		LocalUser.Instance.SuggestName((ModelResponse response) =>
		{
			HandleSuggestedUsername(response);
		});
	}

	protected void HandleSuggestedUsername(ModelResponse response)
	{
		if (response.IsSuccess)
		{
			Successometer.Instance.Hide();
			// Reads the suggestion from LocalUser, where the success branch relies on SuggestName
			// having stored it.
			UsernameInput.Text = LocalUser.Instance.suggestedUsername;
		}
		else
		{
			Successometer.Instance.FailAndHide();
		}
	}
}
