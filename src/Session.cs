/*
 * Holds the app-wide login state and moves the user between new-user, guest and registered states.
 * OpenSession loads the stored status and sub-models, then chooses a start path by platform and
 * status. The login, sign-up and logout methods change Status, raise the matching events and
 * persist the result through Save. Status changes raise StatusDidChange, except in
 * ResetToNewUserStatus, which writes the field directly. The Facebook session is created lazily,
 * and its invalid-session event triggers a disconnect for guests or a delayed forced logout for
 * everyone else. Save writes the status key together with the Facebook and local-user models, so
 * these are persisted as a unit.
 */
using System;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using Melvenex;

public class Session
{
    private const string LanroRiaSessionStatusKey = "LanroRiaSessionStatusKey";

    // KEEP THIS! We use it to check 'legacy' migrated users.
    private const string LegacyLanroRiaLoginStatusKey = "Session.LanroRiaLoginStatusKey";


    #region Singleton

    private static Session instance;
    /// <summary>
    /// Only the first creation takes the lock; the outer null check keeps later reads lock-free.
    /// </summary>
    private static object syncRoot = new object();

    private Session()
    {
    }

    public static Session Instance
    {
        get 
        {
            if (instance == null)
            {
                lock (syncRoot)
                {
                    if (instance == null) 
                        instance = new Session();
                }
            }

            return instance;
        }
    }

    #endregion

    #region State

    /// <summary>
    /// Persisted as its integer value, so the member order fixes the stored numbers.
    /// </summary>
    public enum StatusType
    {
        NewUser,
        Guest,
        RegisteredUser
    }

    private StatusType _status;

    public StatusType Status
    {
        get { return _status; }
        set
        {
            // StatusDidChange fires only on an actual change; assigning the current value does
            // nothing.
            if (_status == value)
                return;

            _status = value;

            if (StatusDidChange != null)
                StatusDidChange();
        }
    }

    public bool IsLoggedIn { get { return (Status != StatusType.NewUser); } }
    public bool IsGuest { get { return (Status == StatusType.Guest); } }
    public bool IsRegisteredUser { get { return (Status == StatusType.RegisteredUser); } }
    public bool IsFacebookAuthed { get { return FacebookSession.IsLoggedIn; } }
    public bool IsEmailAuthed { get { return LocalUser.Instance.hasPassword; } }

    private AdFreeChecker _adFreeChecker = null;

    /// <summary>
    /// Creates and initialises the checker once; IsAdFree and the session-opening paths all go
    /// through here.
    /// </summary>
    private void CreateAdFreeCheckerIfNeeded()
    {
        if (_adFreeChecker == null)
        {
            _adFreeChecker = new AdFreeChecker();
            _adFreeChecker.Init();
        }
    }

    public bool IsAdFree
    {
        get
        {
            CreateAdFreeCheckerIfNeeded();

            return _adFreeChecker.IsAdFree;
        }
    }

    private FacebookSession _facebookSession = null;
    /// <summary>
    /// The invalid-session handler is attached once, on first access, so every caller shares one
    /// subscribed instance.
    /// </summary>
    public FacebookSession FacebookSession
    {
        get
        {
            if (_facebookSession == null)
            {
                _facebookSession = new FacebookSession();
                _facebookSession.InvalidSessionDidOpen += FacebookInvalidSessionDidOpen;
            }
            return _facebookSession;
        }
    }

    #endregion

    #region Events

    public event Action SessionDidOpen;

    public event Action DidLogin;
    public event Action DidSignUp;
    public event Action WillLogOut;
    public event Action DidLogOut;

    public event Action StatusDidChange;

    #endregion

    #region Persistable

    /** Load our session state, including user models. */
    private void Load()
    {
        // Load sub-models
        //
        FacebookSession.Load();
        // Sub-models load first. The status key, when present, is cast straight back to
        // StatusType; otherwise the legacy key is converted.
        LocalUser.Instance.Load();

        // Status
        //
        if (ObscuredPrefs.HasKey(LanroRiaSessionStatusKey))
            Status = (StatusType)ObscuredPrefs.GetInt(LanroRiaSessionStatusKey);
        else
            ConvertFromLegacyStatus();
    }

    private void ConvertFromLegacyStatus()
    {
        // Legacy value 1 maps to RegisteredUser, 2 to Guest, and anything else to NewUser. Save
        // writes the new key before the legacy key is deleted, so the next Load reads the new key
        // instead of converting again.
        var legacyStatusType = ObscuredPrefs.GetInt(LegacyLanroRiaLoginStatusKey);

        switch (legacyStatusType)
        {
            case 1:
                Status = StatusType.RegisteredUser;
                break;

            case 2:
                Status = StatusType.Guest;
                break;

            default:
                Status = StatusType.NewUser;
                break;
        }

        Save();
        ObscuredPrefs.DeleteKey(LegacyLanroRiaLoginStatusKey);
    }

    /** Save our session state, including user models. */
    private void Save()
    {
        // Status
        //
        ObscuredPrefs.SetInt(LanroRiaSessionStatusKey, (int)Status);

        // Save sub-models
        //
        FacebookSession.Save();
        // Every caller therefore persists the status, the Facebook session and the local user
        // together.
        LocalUser.Instance.Save();
    }

    /** Reset our session state. */
    private void Reset()
    {
        // Only the status key is removed; the Facebook and local-user data stay stored.
        ObscuredPrefs.DeleteKey(LanroRiaSessionStatusKey);
    }

    public void ResetToNewUserStatus()
    {
        // Writes the field directly, so StatusDidChange does not fire, and persists only the
        // status key, not the sub-models.
        _status = StatusType.NewUser;
        ObscuredPrefs.SetInt(LanroRiaSessionStatusKey, (int)Status);
    }

    #endregion

    #region Session Management

    /** Start a session. */
    public void OpenSession(Action completion)
    {
        // Load must run first so the branch below sees the persisted status. A NewUser on a
        // non-web platform completes without SessionDidOpen.
        Load();

        CreateAdFreeCheckerIfNeeded();

        // On the web platform the session always starts from NewUser and a cleared Facebook
        // session, whatever status was stored.
        if (Global.Platform == Platform.Web)
            OpenWebGLFacebookSession(completion);
        else if (IsGuest)
            OpenGuestSession(completion);
        else if (IsRegisteredUser)
            OpenRegisteredUserSession(completion);
        else
            completion();
    }

    private void OpenWebGLFacebookSession(Action completion)
    {
        ResetToNewUserStatus();
        FacebookSession.Reset();

        FacebookManager.Login((response, wasCancelled) =>
        {
            // Branches on FB.IsLoggedIn rather than on the response. SessionDidOpen and completion
            // run on both branches, even when the backend login fails.
            if (Facebook.Unity.FB.IsLoggedIn)
            {
                Successometer.Instance.Show("Starting Session...");
                LoginToLanroRiaWithFacebook((success, cancelled, authStatus) =>
                {
                    Successometer.Instance.Hide();

                    if (success.IsSuccess && authStatus == FacebookAuthStatus.OK)
                    {
                        AnalyticsManager.Instance.TrackEvent(AnalyticsKey.Login, AnalyticsKey.AuthType, AnalyticsKey.AuthTypeFacebook);
                    }

                    if (SessionDidOpen != null)
                        SessionDidOpen();

                    completion();
                });
            }
            else
            {
                // Without Facebook auth the local user is cleared, and the status stays at NewUser
                // from the reset above.
                LocalUser.Instance.Reset();

                if (SessionDidOpen != null)
                    SessionDidOpen();

                completion();
            }
        }, false);
    }

    private void OpenGuestSession(Action completion)
    {
        if (SessionDidOpen != null)
            SessionDidOpen();

        completion();
    }

    private void OpenRegisteredUserSession(Action completion)
    {
        // A registered status without a uuid is logged out instead, and SessionDidOpen is not
        // raised on that path.
        if (!Melvenex.Assert.IsNotNullOrEmpty(LocalUser.Instance.uuid))
        {
            LogOut();
            completion();
            return;
        }
        
        if (SessionDidOpen != null)
            SessionDidOpen();

        completion();
    }

    /** Login to the LanroRia with Facebook credentials (will fail if Facebook is not authenitcated). */
    public void LoginToLanroRiaWithFacebook(Action<ModelResponse, bool, FacebookAuthStatus> completion)
    {
        LocalUser.Instance.DeleteTemporaryIdentity();

        FacebookSession.Login((sessionResponse, wasCancelled) =>
        {
            if (sessionResponse.IsSuccess)
            {
                var authenticator = new FacebookAuthenticator(LocalFacebookUser.Instance.ID);
                authenticator.Login((authenticatorResponse, authStatus) =>
                {
                    if (authenticatorResponse.IsSuccess && authStatus == FacebookAuthStatus.OK)
                        CompleteSuccessfulRegisteredUserLogin();

                    completion(authenticatorResponse, wasCancelled, authStatus);
                });
            }
            else
            {
                // When the Facebook session fails, the status argument is OK anyway, so callers
                // must check the response before the status.
                completion(sessionResponse, wasCancelled, FacebookAuthStatus.OK);
            }
        });
    }


    /** Login to the LanroRia with username / email credentials. */
    public void LoginToLanroRiaWithCredentials(string emailOrUsername, string password, Action<ModelResponse, EmailAuthStatus> completion)
    {
        LocalUser.Instance.DeleteTemporaryIdentity();

        LanroRiaAuthenticator authenticator = new LanroRiaAuthenticator(null, emailOrUsername, password);
        authenticator.Login((response, authCode) =>
        {
            // Any failure drops the status to NewUser, including a successful response with a
            // non-OK code.
            if (response.IsSuccess && authCode == EmailAuthStatus.OK)
                CompleteSuccessfulRegisteredUserLogin();
            else
                Status = StatusType.NewUser;

            completion(response, authCode);
        });
    }

    /** Login to the LanroRia with Email credentials. */
    public void LoginToLanroRiaWithEmail(string email, string password, Action<ModelResponse, EmailAuthStatus> completion)
    {
        LocalUser.Instance.DeleteTemporaryIdentity();

        LanroRiaAuthenticator authenticator = new LanroRiaAuthenticator(email, null, password);
        authenticator.Login((response, authCode) =>
        {
            if (response.IsSuccess && authCode == EmailAuthStatus.OK)
                CompleteSuccessfulRegisteredUserLogin();
            else
                Status = StatusType.NewUser;

            completion(response, authCode);
        });
    }

    /** Login the session as a guest. */
    public void LoginAsGuest()
    {
        // Returns early when the user is already a guest, so DidSignUp fires only on the change
        // into Guest.
        if (Status == StatusType.Guest)
            return;

        Status = StatusType.Guest;

        if (DidSignUp != null)
            DidSignUp();

        Save();
    }

    public void MigrationLogin(System.Action completion)
    {
        Load();
        CreateAdFreeCheckerIfNeeded();

        new SessionMigrator().Login(completion);
    }

    /** Login to a user with a UUID as theire temporary identity. */
    public void LoginToLanroRiaWithUUID(string uuid, Action<ModelResponse> completion)
    {
        // The uuid is set before Fetch and cleared again on failure, so a failed attempt leaves no
        // uuid in LocalUser.
        LocalUser.Instance.uuid = uuid;
        LocalUser.Instance.Fetch((response) =>
        {
            if (response.IsSuccess)
                CompleteSuccessfulRegisteredUserLogin();
            else
            {
                LocalUser.Instance.uuid = null;
                Status = StatusType.NewUser;
            }

            completion(response);
        });
    }

    /** Sign up a new user. */
    public void SignUp(string username, Action<ModelResponse> completion)
    {
        // The nested check fails only when email or password is empty and Facebook is also not
        // logged in; either credential route allows sign-up.
        if (string.IsNullOrEmpty(LocalUser.Instance.email) || string.IsNullOrEmpty(LocalUser.Instance.password))
            if (!FacebookSession.IsLoggedIn)
            {
                completion(ModelResponse.Fail);
                return;
            }

        LocalUser.Instance.DeleteTemporaryIdentity();
        LocalUser.Instance.username = username;

        LocalUser.Instance.Create((response) =>
        {
            if (response.IsSuccess)
            {
                Status = StatusType.RegisteredUser;
                Save();

                if (DidSignUp != null)
                    DidSignUp();
            }
            else
                Status = StatusType.NewUser;

            completion(response);
        });
    }

    /** Create a temporary identity (so that a user can play without logging before signup). */
    public void CreateTemporaryIdentity(Action<ModelResponse> completion)
    {
        var user = new User();
        // On success, copies the new user's uuid and username into LocalUser and marks the
        // identity as temporary; the status itself is left unchanged.
        user.FetchTemporary((response) =>
        {
            if (response.IsSuccess)
            {
                LocalUser.Instance.uuid = user.uuid;
                LocalUser.Instance.username = user.username;
                LocalUser.Instance.hasTemporaryIdentity = true;
                Save();
            }

            completion(response);
        });
    }

    /** Complete any post-login work. */
    private void CompleteSuccessfulRegisteredUserLogin()
    {
        // Status is set before DidLogin so listeners see RegisteredUser, and Save then persists it
        // with the sub-models.
        Status = StatusType.RegisteredUser;

        if (DidLogin != null)
            DidLogin();

        Save();
    }

    /** Prompt the user to connect to facebook. This applies to both accounts without fb connected, or with. */
    public void ConnectToFacebook(Action completion)
    {
        new ConnectToFacebookHelper().PromptToConnectToFacebook(completion);
    }

    /** Sign out of facebook. */
    public void DisconnectFromFacebook()
    {
        if (!Instance.IsFacebookAuthed)
            return;

        // Registered users also clear their stored facebookID and push the update, whose response
        // is ignored, before the local sign-out.
        if (IsRegisteredUser && !string.IsNullOrEmpty(LocalUser.Instance.facebookID))
        {
            LocalUser.Instance.facebookID = string.Empty;
            LocalUser.Instance.Update((response) => {});
        }

        FacebookSession.SignOut();
    }

    public void FacebookInvalidSessionDidOpen()
    {
        // Guests only lose the Facebook connection. Other users are logged out and returned to the
        // welcome screen after a one-second delay, while the failed assert is raised immediately.
        if (IsGuest)
        {
            DisconnectFromFacebook();
        }
        else
        {
            AutoInstantiatingSingleton<CoroutineProxy>.Instance.DelayedLambda(1f, () => {
                ForceRelogin();
                AlertAboutFacebookSessionExpired();
            });

            CreateFailedAssert();
        }
    }

    private void CreateFailedAssert()
    {
        var token = Facebook.Unity.AccessToken.CurrentAccessToken;
        if (token == null)
            Melvenex.Assert.Fail("Facebook token is null");
        else
            Melvenex.Assert.Fail(string.Format("Facebook login has failed! Expiration date: {0}", token.ExpirationTime));
    }

    private void ForceRelogin()
    {
        LogOut();
        RootView.Instance.AppNavController.ResetTo(RootView.Instance.AppNavController.WelcomeViewController, false);
    }

    private void AlertAboutFacebookSessionExpired()
    {
        Alert.Instance.Show("Facebook Login Expired", "Your facebook session has expired. Please re-login.", "OK", (Alert.OnPress)null, false);
    }

    /** Sign out */
    public void LogOut()
    {
        // WillLogOut runs before notifications and status are cleared. Setting NewUser raises
        // StatusDidChange when the status changes, and Reset removes the stored key before
        // DidLogOut fires.
        if (WillLogOut != null)
            WillLogOut();

        PushNotificationWrapper.Instance.ClearAllLocalNotifications();

        Status = StatusType.NewUser;
        Reset();

        if (DidLogOut != null)
            DidLogOut();
    }

    #endregion
}
