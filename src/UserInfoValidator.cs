/*
 * Shows a one-time prompt to a registered user whose email is malformed or whose username had
 * emoji stripped, with a button that opens account settings. Whether each prompt has been shown is
 * stored in ObscuredPrefs, so it survives restarts and is not shown again once set. Validate
 * checks the email first and skips the username check when the email prompt was just shown,
 * leaving it for a later call.
 */
using System;
using CodeStage.AntiCheat.ObscuredTypes;

public class UserInfoValidator {
	const string AlertedAboutBadEmailKey = "Session.AlertedAboutBadEmailKey";
	const string AlertedAboutBadUsernameKey = "Session.AlertedAboutBadUsernameKey";
	
	User _user;
	
	public UserInfoValidator(User user) {
		_user = user;
	}
	
	/// <summary>
	/// Stored as 1 or 0; any nonzero value reads as true.
	/// </summary>
	bool HasAlertedAboutBadEmail {
		get {
			const int No = 0;
			return ObscuredPrefs.GetInt(AlertedAboutBadEmailKey) != No;
		}
		set {
			int val = value ? 1 : 0;
			ObscuredPrefs.SetInt(AlertedAboutBadEmailKey, val);
		}
	}
	
	bool HasAlertedAboutBadUsername {
		get {
			const int No = 0;
			return ObscuredPrefs.GetInt(AlertedAboutBadUsernameKey) != No;
		}
		set {
			int val = value ? 1 : 0;
			ObscuredPrefs.SetInt(AlertedAboutBadUsernameKey, val);
		}
	}
	
	public void Validate() {
		// Unregistered users are never prompted.
		if (!Session.Instance.IsRegisteredUser) {
			return;
		}
		
		bool invalidEmail = AlertIfBadEmail();
		
		if (!invalidEmail) {
			AlertIfBadUsername();
		}
	}
	
	bool AlertIfBadEmail() {
		if (HasAlertedAboutBadEmail) {
			return false;
		}
		
		if (IsEmailValid()) {
			return false;
		}
		
		AlertAboutBadEmail();
		return true;
	}
	
	bool IsEmailValid() {
		// A missing email counts as valid; only a present but malformed one triggers the prompt.
		if (String.IsNullOrEmpty(_user.email)) {
			return true;
		}
		
		return RegexHelper.IsValidEmail(_user.email);
	}
		
	void AlertAboutBadEmail() {
		// The flag is set before showing, so the prompt appears once whichever button is chosen.
		HasAlertedAboutBadEmail = true;
		
		Alert.Instance.Show("Invalid Email", "Your account has an invalid email. Please change it now so you can retrieve lost passwords and login on other devices.", "Cancel", "Change", (int index) => {
			// Index 1 is the second button, Change.
			if (index == 1) {
				RootView.Instance.AppNavController.ResetTo(RootView.Instance.AppNavController.AccountSettingsViewController, false);
			}
		}, false);
	}
	
	bool AlertIfBadUsername() {
		if (HasAlertedAboutBadUsername) {
			return false;
		}
		
		if (IsUsernameValid()) {
			return false;
		}
		
		AlertAboutBadUsername();
		return true;
	}
	
	bool IsUsernameValid() {
		// Relies on flaggedUsername, which User sets when emoji were stripped from the name.
		if (_user.flaggedUsername) {
			return false;
		}
		
		return true;
	}
	
	void AlertAboutBadUsername() {
		HasAlertedAboutBadUsername = true;
		
		Alert.Instance.Show("Invalid Username", "Your username may have characters (emoji) that are not searchable by Android players. Please consider removing them.", "Cancel", "Change", (int index) => {
			if (index == 1) {
				RootView.Instance.AppNavController.ResetTo(RootView.Instance.AppNavController.AccountSettingsViewController, false);
			}
		}, false);
	}
}
