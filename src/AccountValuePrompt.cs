/*
 * Implements a one-shot prompt. Each of the three buttons reports its choice through DidRespond,
 * if a listener is set, and then Close clears the delegate and destroys the prompt's game object,
 * so each prompt delivers at most one response.
 */
using System;
using UnityEngine;

public class AccountValuePrompt : BehaviourBase {
  public StandardButton signupButton;
  public StandardButton cancelButton;
  public StandardButton loginButton;

  public Action<ResponseAction> DidRespond;

  void Start() {
    if (signupButton != null) {
      signupButton.OnTap += HandleSignup;
    }

    if (cancelButton != null) {
      cancelButton.OnTap += HandleCancel;
    }

    if (loginButton != null) {
      loginButton.OnTap += HandleLogin;
    }
  }

  public void HandleSignup(Button button) {
    if (DidRespond != null) {
      DidRespond(ResponseAction.Signup);
    }
    Close();
  }

  public void HandleCancel(Button button) {
    if (DidRespond != null) {
      DidRespond(ResponseAction.Cancel);
    }
    Close();
  }

  public void HandleLogin(Button button) {
    if (DidRespond != null) {
      DidRespond(ResponseAction.Login);
    }
    Close();
  }

  private void Close() {
    if (DidRespond != null) {
      // Clearing the delegate before Destroy keeps any further taps on this instance from reaching
      // the listener.
      DidRespond = null;
    }
    
    Destroy(gameObject);
  }

  public enum ResponseAction {
    Cancel, Signup, Login
  }

}
