/*
 * Runs the account settings screen. When the screen appears, it records the background sprite's
 * starting position and height once. It then fetches the local user at most once a minute and lays
 * out the fields, the Facebook controls and the password controls for the current login state. An
 * Update tap trims and validates the inputs, looks up the first changed value of username, email
 * or phone on a throwaway User, and saves to the local user only if that lookup does not turn up a
 * UUID. The other buttons push screens, sign out, connect or disconnect Facebook, or request a
 * generated password by email. LayoutForLoginState reads the recorded initial sprite values, so
 * SetInitialValues must run before any layout pass.
 */
using System;
using UnityEngine;

public class AccountSettingsViewController : ViewController {
  public TextInput UsernameInput;
  public TextInput EmailInput;
  public Button UpdateButton;
  public Button ManageBlockedUsersButton;
  public Button SignoutButton;
  public TextInput PhoneInput;
  public Label FacebookSignedInAsLabel;
  public Label FacebookNameLabel;
  public Button ChangePasswordButton;
  public Button ConnectFacebookButton;
  public Button DisconnectFacebookButton;
  public Button GeneratePasswordButton;
  public tk2dSlicedSprite BGSprite;

  /// <summary>
  /// These are captured once so that each layout pass adds its height change to the original size
  /// instead of stacking on the previous pass.
  /// </summary>
  private float _initialBGSpriteY;
  private float _initialBGSpriteHeight;

  private bool _areInitialValuesSet;

  private DraggableView _draggableView;
  /// <summary>
  /// Starts at the default DateTime, so the first FetchAndPopulate is always far more than a minute
  /// later and goes ahead.
  /// </summary>
  private DateTime _lastFetchTime;
  /// <summary>
  /// Becomes true once the user taps Save on the asterisk prompt. The shown code never clears it,
  /// so that prompt appears at most once per instance.
  /// </summary>
  bool _validatedEmojiReplacement;

  /// <summary>
  /// LayoutForLoginState dereferences _draggableView to resize the scroll content, so this lookup
  /// has to succeed.
  /// </summary>
  public void Awake() {
    _draggableView = GetComponent<DraggableView> ();
  }

  /// <summary>
  /// Each handler is attached only if its button is assigned, so a layout that lacks a button
  /// simply lacks that action.
  /// </summary>
  public void Start() {
    if (UpdateButton != null) {
      UpdateButton.OnTap += HandleUpdate;
    }

    if (ChangePasswordButton != null) {
      ChangePasswordButton.OnTap += HandleChangePassword;
    }

    if (SignoutButton != null) {
      SignoutButton.OnTap += HandleSignout;
    }

    if (ConnectFacebookButton != null) {
      ConnectFacebookButton.OnTap += HandleConnectFacebook;
    }

    if (DisconnectFacebookButton != null) {
      DisconnectFacebookButton.OnTap += HandleDisconnectFacebook;
    }

    if (GeneratePasswordButton != null) {
      GeneratePasswordButton.OnTap += HandleGeneratePassword;
    }

    if (ManageBlockedUsersButton != null) {
      ManageBlockedUsersButton.OnTap += HandleManageBlockedUsers;
    }
  }


  public override void ViewDidAppear(bool fromBackButton) {
    base.ViewDidAppear (fromBackButton);

    // This must come before the fetch, because the fetch callback calls LayoutForLoginState, which
    // reads the initial sprite values.
    SetInitialValues ();
    FetchAndPopulate ();
  }

  private void SetInitialValues() {
    if (!_areInitialValuesSet) {
      _areInitialValuesSet = true;

      _initialBGSpriteY = BGSprite.transform.localPosition.y;
      _initialBGSpriteHeight = BGSprite.dimensions.y;
    }
  }

  public void FetchAndPopulate() {
    // Throttles refetching. For example, a fetch at 10:00:00 followed by a reappearance at
    // 10:00:40 gives 0.67 minutes, so the method returns without a fetch or relayout.
    if ((DateTime.Now - _lastFetchTime).TotalMinutes < 1) {
      return;
    }

    Successometer.Instance.Show("Loading...");

    LocalUser.Instance.Fetch(
      response => {
        if (response.IsSuccess) {
          // The timestamp is set only on success, so a failed or timed-out fetch is retried the
          // next time the screen appears.
          _lastFetchTime = DateTime.Now;
          Successometer.Instance.Hide();
          LayoutForLoginState();
        } else if (response.IsTimeout) {
          Successometer.Instance.TimeoutAndHide();
        } else {
          Successometer.Instance.FailAndHide();
        }
      });
  }

  private void PopulateFields() {
    // A flagged username makes the field show displayname instead. Email, phone and the Facebook
    // name are filled only on the mobile platform.
    if (LocalUser.Instance.flaggedUsername) {
      UsernameInput.Text = LocalUser.Instance.displayname;
    } else {
      UsernameInput.Text = LocalUser.Instance.username;
    }

    if (Global.Platform == Platform.Mobile) {
      EmailInput.Text = LocalUser.Instance.email;
      PhoneInput.Text = LocalUser.Instance.phone;

      if (Session.Instance.IsFacebookAuthed) {
        FacebookNameLabel.text = LocalFacebookUser.Instance.Name;
      }
    }
  }

  private void HandleUpdate(Button button) {
    if (UsernameInput != null) {
      // A null Text stays null and anything else is trimmed, so the validators and the change
      // checks below see trimmed values.
      UsernameInput.Text = UsernameInput.Text == null ? UsernameInput.Text : UsernameInput.Text.Trim();
    }

    if (EmailInput != null) {
      EmailInput.Text = EmailInput.Text == null ? EmailInput.Text : EmailInput.Text.Trim ();
    }

    if (PhoneInput != null) {
      PhoneInput.Text = PhoneInput.Text == null ? PhoneInput.Text : PhoneInput.Text.Trim ();
    }

    // Short-circuit evaluation stops at the first failing validator, so at most one alert is shown
    // per tap.
    if (!ValidateUsername() || !ValidateEmail() || !ValidatePhone()) {
      return;
    }

    // When the prompt is shown this returns false. Tapping Save there re-enters HandleUpdate with
    // the flag set, which passes this check.
    if (!ValidateEmojiReplacement()) {
      return;
    }

    // The lookup results are written into validationUser. A successful lookup that leaves it with
    // a UUID counts as the value being taken: the inputs revert to the local user's values and the
    // matching "Taken" message is shown. Any outcome that is not that and not a timeout or failure
    // falls through to UpdateUser.
    var validationUser = new User();
    var takenAlertString = String.Empty;

    var callback = new Action<ModelResponse>(response => {
      if (response.IsSuccess && validationUser.HasUUID) {
        if (UsernameInput != null) {
          UsernameInput.Text = LocalUser.Instance.username;
        }

        if (EmailInput != null) {
          EmailInput.Text = LocalUser.Instance.email;
        }

        if (PhoneInput != null) {
          PhoneInput.Text = LocalUser.Instance.phone;
        }

        Successometer.Instance.FailAndHide(takenAlertString);
      } else if (response.IsTimeout) {
        Successometer.Instance.TimeoutAndHide();
      } else if (response.IsFail) {
        Successometer.Instance.FailAndHide();
      } else {
        UpdateUser();
      }
    });

    // Only the first changed field is looked up, in the order username, email, phone. For example,
    // changing both username and email checks only the username, yet UpdateUser then saves all
    // three inputs. If nothing changed, the tap does nothing.
    if (UsernameInput != null && LocalUser.Instance.username != UsernameInput.Text) {
      validationUser.username = UsernameInput.Text;
      takenAlertString = "Username Taken";
      Successometer.Instance.Show("Loading...");
      validationUser.FetchByUsername(callback);
    } else if (EmailInput != null && LocalUser.Instance.email != EmailInput.Text) {
      validationUser.email = EmailInput.Text;
      takenAlertString = "Email Taken";
      Successometer.Instance.Show("Loading...");
      validationUser.FetchByEmail(callback);
    } else if (PhoneInput != null && LocalUser.Instance.phone != PhoneInput.Text && !String.IsNullOrEmpty(PhoneInput.Text)) {
      validationUser.phone = PhoneInput.Text;
      takenAlertString = "Phone # Taken";
      Successometer.Instance.Show("Loading...");
      validationUser.FetchByPhone(callback);
    } else if (PhoneInput != null && String.IsNullOrEmpty(PhoneInput.Text) && !String.IsNullOrEmpty(LocalUser.Instance.phone)) {
      Successometer.Instance.Show("Loading...");
      UpdateUser();
    }
  }

  /// <summary>
  /// The inputs are copied into LocalUser before Update is called, so the local model holds the new
  /// values even when the save then fails or times out.
  /// </summary>
  private void UpdateUser() {
    if (UsernameInput != null) {
      LocalUser.Instance.username = UsernameInput.Text;
    }

    if (EmailInput != null) {
      LocalUser.Instance.email = EmailInput.Text;
    }

    if (PhoneInput != null) {
      LocalUser.Instance.phone = PhoneInput.Text;
    }

    LocalUser.Instance.Update(
      response => {
        if (response.IsSuccess) {
          // The relayout repopulates the fields from the saved LocalUser.
          LayoutForLoginState();
          Successometer.Instance.SucceedAndHide();
        } else if (response.IsTimeout) {
          Successometer.Instance.TimeoutAndHide();
        } else {
          Successometer.Instance.FailAndHide();
        }
      });
  }

  private void HandleChangePassword(Button button) {
    Push(RootView.Instance.AppNavController.ChangePasswordViewController);
  }

  private void HandleSignout(Button button) {
    Alert.Instance.Show("Sign Out?", 
              "Are you sure you want to sign out? Your multiplayer games will be available if you sign back in,"+
              " but you will lose your single player games.",
              "Cancel", "OK", buttonIndex => {
                // Index 1 is the "OK" button. Anything else, including Cancel, does nothing.
                if (buttonIndex == 1) {
                  Successometer.Instance.ShowAndHide(2, Successometer.State.Success, "Logged out");
                  Session.Instance.LogOut();

                  // The reset waits 2.4, longer than the 2 passed to ShowAndHide, and the false
                  // argument is passed through to ResetTo.
                  DelayedLambda(2.4f, () => {
                    ResetTo(RootView.Instance.AppNavController.WelcomeViewController, false);
                  } );
                }
              });
  }

  private void HandleConnectFacebook(Button button) {
    Session.Instance.ConnectToFacebook(() => {
      // The callback runs whatever the outcome, so the layout is refreshed only if Facebook is now
      // authenticated.
      if (!Session.Instance.IsFacebookAuthed) {
        return;
      }

      LayoutForLoginState();
    } );
  }

  private void HandleDisconnectFacebook(Button button) {
    Alert.Instance.Show("Disconnect Facebook?", 
        "Are you sure? You will no longer be able to start games directly with your Facebook friends.",
        "Cancel", "OK", buttonIndex => {
          if (buttonIndex == 1) {
            DisconnectFacebook();
          }
        });
  }

  /// <summary>
  /// The session disconnects right away, and the relayout waits 2, the same value passed to the
  /// banner.
  /// </summary>
  private void DisconnectFacebook() {
    Session.Instance.DisconnectFromFacebook();
    Successometer.Instance.ShowAndHide(2, Successometer.State.Success, "Disconnected");
    DelayedLambda(2, () => {
      LayoutForLoginState();
    } );
  }

  private void HandleGeneratePassword(Button button) {
    // The generated password is sent by email, so an empty email field stops the process before
    // the confirmation prompt.
    if (String.IsNullOrEmpty(EmailInput.Text)) {
      Alert.Instance.Show("Email Required", 
        "In order to set a password for login, you must provide your email address. " +
        "Please enter an email above and try again.",
        "OK", index => { });
      return;
    }

    Alert.Instance.Show("Generate Password", 
      "If you tap the \"Generate\" button below, a password will be sent to the email above. " +
      "You can come back here and change it anytime.",
      "Cancel", "Generate", index => {
        if (index == 1) {
          Successometer.Instance.Show("Generating...");
          // If the local user has no stored email, the typed one is saved first and the reset
          // follows only if that save succeeds. Otherwise the reset goes to the stored LocalUser
          // email, even when the field holds a different address.
          if (!String.IsNullOrEmpty(EmailInput.Text) && String.IsNullOrEmpty(LocalUser.Instance.email)) {
            LocalUser.Instance.email = EmailInput.Text;
            LocalUser.Instance.Update(response => {
              if (response.IsSuccess) {
                FinishGeneratingPassword();
              } else if (response.IsTimeout) {
                Successometer.Instance.TimeoutAndHide();
              } else {
                Successometer.Instance.FailAndHide();
              }
            } );
          } else {
            FinishGeneratingPassword();
          }
        }
      });

  }

  private void FinishGeneratingPassword() {
    // The address comes from LocalUser rather than from the input, which is why the branch above
    // saves the typed email first when none is stored.
    LocalUser.Instance.ResetPassword(LocalUser.Instance.email, response => {
      if (response.IsSuccess) {
        Successometer.Instance.SucceedAndHide();
      } else if (response.IsTimeout) {
        Successometer.Instance.TimeoutAndHide();
      } else {
        Successometer.Instance.FailAndHide();
      }
    });
  }

  private void HandleManageBlockedUsers(Button button) {
    RootView.Instance.AppNavController.Push(RootView.Instance.AppNavController.BlockedUsersViewController, true);
  }


  /// <summary>
  /// A missing input passes. An empty name or one that Nomoji.HasEmoji flags fails with an alert.
  /// </summary>
  private bool ValidateUsername() {
    if (UsernameInput == null) {
      return true;
    } else if (String.IsNullOrEmpty(UsernameInput.Text)) {
      Alert.Instance.Show("No Username", "Please enter a username", "OK", index => { });
      return false;
    } else if(Nomoji.HasEmoji (UsernameInput.Text)) {
      Alert.Instance.Show("Invalid Username", "You've entered a symbol character (emoji) that we don't currently allow.", "OK", index => { }); 
      return false;
    }
    return true;
  }

  bool ValidateEmojiReplacement() {
    // For example, "bob*" makes the first Update tap show this prompt and return false. Save sets
    // the flag and re-runs the update, which then passes here.
    if (UsernameInput.Text.Contains("*") && !_validatedEmojiReplacement) {
      Alert.Instance.Show("Username has *", "Your username contains *, which may be replacing " + 
          "emoji that we no longer support. Do you want to save the * in your username?", 
          "Cancel", "Save", idx => {
        if (idx == 1) {
          _validatedEmojiReplacement = true;
          HandleUpdate(UpdateButton);
        }
      });
      return false;
    }
    return true;
  }

  private bool ValidateEmail() {
    if (EmailInput == null) {
      return true;
    }

    string email = EmailInput.Text;
    if (String.IsNullOrEmpty(email)) {
      // An empty email is accepted only when the user has no password and no stored email. Once
      // either exists, an email is required.
      if (!LocalUser.Instance.hasPassword && String.IsNullOrEmpty(LocalUser.Instance.email)) {
        return true;
      }

      Alert.Instance.Show("No Email", "Please enter an email", "OK", index => { });
      return false;
    } else if (!RegexHelper.IsValidEmail(email)) {
      Alert.Instance.Show("Invalid Email", "Please enter a valid email", "OK", index => { });
      return false;
    }

    return true;
  }

  private bool ValidatePhone() {
    if (PhoneInput == null) {
      return true;
    }

    string phone = PhoneInput.Text;
    // The phone is optional: empty passes, and anything else must match RegexHelper.IsValidPhone.
    if (String.IsNullOrEmpty(phone)) {
      return true;
    } else if (!RegexHelper.IsValidPhone(phone)) {
      Alert.Instance.Show("Invalid Phone", "The (optional) phone number you entered appears invalid.", "OK", index => { });
      return false;
    }

    return true;
  }

  private void LayoutForLoginState() {
    // This is true only when the user is authenticated with both Facebook and email. Only then is
    // the disconnect button shown and 48 units of height added.
    var offsetBigZ = false;
    PopulateFields ();

    if (Session.Instance.IsFacebookAuthed) {
      FacebookSignedInAsLabel.gameObject.SetActive(true);
      FacebookNameLabel.gameObject.SetActive(true);
      ConnectFacebookButton.CachedGameObject.SetActive(false);

      if (Session.Instance.IsEmailAuthed) {
        offsetBigZ = true;
      }
    } else {
      FacebookSignedInAsLabel.gameObject.SetActive(false);
      FacebookNameLabel.gameObject.SetActive(false);
      ConnectFacebookButton.CachedGameObject.SetActive(true);
    }

    if (Session.Instance.IsEmailAuthed) {
      ChangePasswordButton.CachedGameObject.SetActive(true);
      GeneratePasswordButton.CachedGameObject.SetActive(false);
    } else {
      ChangePasswordButton.CachedGameObject.SetActive(false);
      GeneratePasswordButton.CachedGameObject.SetActive(true);
    }

    float heightModifier = 0;

    if (offsetBigZ) {
      heightModifier = 48;
      DisconnectFacebookButton.CachedGameObject.SetActive(true);
      var disconnectBtnPos = DisconnectFacebookButton.CachedTransform.localPosition;
      disconnectBtnPos.y -= 48f;
      // For example, with the disconnect button at y = -100, the blocked-users button moves to y =
      // -148.
      ManageBlockedUsersButton.CachedTransform.localPosition = disconnectBtnPos; //blocked users just below disconnect facebook
    } else {
      DisconnectFacebookButton.CachedGameObject.SetActive(false);
      // With no disconnect button, the blocked-users button takes its slot.
      ManageBlockedUsersButton.CachedTransform.localPosition = DisconnectFacebookButton.CachedTransform.localPosition; //blocked users in the same place
    }

    // Position and height are rebuilt from the recorded initial values, so repeated layout passes
    // do not accumulate.
    BGSprite.transform.localPosition = new Vector3(BGSprite.transform.localPosition.x, _initialBGSpriteY, BGSprite.transform.localPosition.z);
    BGSprite.dimensions = new Vector2(BGSprite.dimensions.x, _initialBGSpriteHeight + heightModifier);

    // The content height is the background height plus the height change plus 20, and the offset
    // centres it against 436. For example, an initial height of 400 with the extra 48 gives a
    // height of 468 and an offset of -(468-436)/2 = -16. Without the extra height it gives 420 and
    // an offset of +8.
    _draggableView.contentView.Size = new Vector2(_draggableView.contentView.Size.x, _initialBGSpriteHeight + heightModifier + 20f);
    _draggableView.contentView.Offset = new Vector2(0, (-(_draggableView.contentView.Size.y - 436f)/2f));
  }
}
