/*
 * Drives connecting the current account to Facebook, from a confirmation alert through to progress
 * feedback. When Facebook is already authenticated, the completion runs at once. Otherwise,
 * choosing Connect shows a progress indicator and takes one of two paths. Guests log in or sign up
 * through Facebook. Other users authorize Facebook, then check whether that Facebook ID already
 * belongs to another account. Register starts a new account from the local Facebook ID. Outcomes
 * show as the indicator's succeed, fail or timeout states, or as an alert when the ID is taken.
 */
using UnityEngine;
using System;

public class ConnectToFacebookHelper
{
    public ConnectToFacebookHelper()
    {
    }

    public void PromptToConnectToFacebook(Action completion)
    {
        if(Session.Instance.IsFacebookAuthed) {
            completion();
            return;
        }

        // Button index 1 is Connect; choosing Cancel (index 0) drops the completion without
        // calling it.
        Alert.Instance.Show("Connect to Facebook?", string.Empty, "Cancel", "Connect", delegate(int index) {
            if(index == 1) {
                ConnectToFacebook(completion);
            }
        });
    }

    private void ConnectToFacebook(Action completion)
    {
        Successometer.Instance.Show("Connecting...");
        if(Session.Instance.IsGuest) {
            GuestConnectToFacebook(completion);
        } else {
            NonGuestConnectToFacebook(completion);
        }
    }

    private void GuestConnectToFacebook(Action completion)
    {
        // An OK auth status means an account already exists for this Facebook ID and is treated as
        // a login; any other status on success is routed to signup.
        Session.Instance.LoginToLanroRiaWithFacebook(delegate(ModelResponse response, bool wasCancelled, FacebookAuthStatus authStatus) {
            if(response.IsSuccess) {
                if(RootView.Instance.BurgerMenu.isActiveAndEnabled) {
                    RootView.Instance.HideBurgerMenu();
                }

                if(authStatus == FacebookAuthStatus.OK) {
                    HandleGuestLogin(completion);
                } else {
                    HandleGuestSignup(completion);
                }

                Successometer.Instance.SucceedAndHide();
                completion();
            } else {
                // On failure, signs Facebook out and shows the failed state before the completion
                // runs.
                DisconnectFacebookDueToNonSuccessfulCall();
                completion();
            }
        });
    }

    private void HandleGuestLogin(Action completion)
    {
        AnalyticsManager.Instance.TrackEvent(AnalyticsKey.Login, AnalyticsKey.AuthType, AnalyticsKey.AuthTypeFacebook);
    }

    private void HandleGuestSignup(Action completion)
    {
        // Stores the Facebook ID on the local user, then sends them to choose a username, leaving
        // the game view first when one is showing.
        LocalUser.Instance.facebookID = LocalFacebookUser.Instance.ID;
        AnalyticsManager.Instance.TrackEvent(AnalyticsKey.SignUp, AnalyticsKey.AuthType, AnalyticsKey.AuthTypeFacebook);

        if(RootView.Instance.isInGame) {
            RootView.Instance.ExitGameView(RootView.Instance.AppNavController.CreateUsernameViewController);
        } else {
            RootView.Instance.AppNavController.Push(RootView.Instance.AppNavController.CreateUsernameViewController);
        }
    }

    private void DisconnectFacebookDueToNonSuccessfulCall()
    {
        Session.Instance.FacebookSession.SignOut();
        Successometer.Instance.FailAndHide();
    }

    private void NonGuestConnectToFacebook(Action completion)
    {
        Session.Instance.FacebookSession.Login(delegate(ModelResponse response, bool wasCancelled) {
            if(response.IsSuccess) {
                // Only registered users go on to the Facebook ID lookup.
                if(Session.Instance.IsRegisteredUser) {
                    RegisteredUserConnectToFacebook(completion);
                }
            } else {
                if(wasCancelled) {
                    Successometer.Instance.Hide();
                }

                // A timed-out response shows the timeout state; any other failure, including a
                // cancel, shows the failed state.
                if(response.IsTimeout) {
                    Successometer.Instance.TimeoutAndHide();
                } else {
                    Successometer.Instance.FailAndHide();
                }
                completion();
            }
        });
    }

    private void RegisteredUserConnectToFacebook(Action completion)
    {
        GetUserByFacebookID(LocalFacebookUser.Instance.ID, delegate(User user, ModelResponse response) {
            if(response.IsSuccess) {
                // The completion runs after every outcome of the lookup, including failures.
                CompleteRegisteredUserConnectIfAvailable(user);
            } else if(response.IsTimeout) {
                Successometer.Instance.TimeoutAndHide();
            } else {
                Successometer.Instance.FailAndHide();
            }
            completion();
        });
    }

    private void CompleteRegisteredUserConnectIfAvailable(User user)
    {
        // Connects when no account holds this Facebook ID or when that account is the local user.
        // Any other owner signs Facebook out and shows the existing-user alert. The server
        // update's result is ignored, and success is shown straight away.
        if(user == null || user == LocalUser.Instance) {
            LocalUser.Instance.facebookID = LocalFacebookUser.Instance.ID;
            LocalUser.Instance.Update(delegate(ModelResponse response) {
            });
            Successometer.Instance.SucceedAndHide();
        } else {
            Session.Instance.FacebookSession.SignOut();
            Successometer.Instance.Hide();
            AlertAboutExistingUser();
        }
    }

    private void AlertAboutExistingUser()
    {
        // Shows the alert after a 0.4 second delay.
        AutoInstantiatingSingleton<CoroutineProxy>.Instance.DelayedLambda(0.4f, delegate() {
            Alert.Instance.Show("Existing User", "That Facebook account is already connected to another Domino! account.", "OK", delegate(int existingUserIndex) {
            });
        });
    }


    /*
     *  Helper Methods 
     */

    private void GetUserByFacebookID(string facebookID, Action<User, ModelResponse> completion)
    {
        // A temporary User carries the ID into the fetch. A successful response without a UUID
        // means no account matched, so it is reported as a null user along with the response.
        User user = new User();
        user.facebookID = facebookID;

        user.FetchByFacebookID(delegate(ModelResponse response) {
            if(response.IsSuccess) {
                if(! user.HasUUID) {
                    completion(null, response);
                } else {
                    completion(user, response);
                }
            } else {
                completion(null, response);
            }
        });
    }

    public void Register()
    {
        Successometer.Instance.Show("Connecting...");
        // Only an unused Facebook ID leads to the username screen; an ID that is already taken
        // shows the existing-user alert instead.
        GetUserByFacebookID(LocalFacebookUser.Instance.ID, delegate(User facebookUser, ModelResponse response) {
            if(response.IsSuccess) {
                if(facebookUser == null) {
                    LocalUser.Instance.facebookID = LocalFacebookUser.Instance.ID;

                    Successometer.Instance.SucceedAndHide();
                    RootView.Instance.AppNavController.Push(RootView.Instance.AppNavController.CreateUsernameViewController);
                } else {
                    Successometer.Instance.Hide();
                    AlertAboutExistingUser();
                }
            } else if(response.IsTimeout) {
                Successometer.Instance.TimeoutAndHide();
            } else {
                Successometer.Instance.FailAndHide();
            }
        });
    }
}
