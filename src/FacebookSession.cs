/*
 * Tracks whether the app considers itself logged in to Facebook, storing that status in obscured
 * prefs and migrating it from an older key on first load. It subscribes to session open and
 * log-out when constructed. On session open, a logged-in status triggers SDK init and a profile
 * fetch. If the SDK reports no login, one token refresh is tried, and InvalidSessionDidOpen is
 * raised if login still fails. Login and SignOut wrap the Facebook manager and keep the stored
 * status in step. Until Load runs, the status holds its default, NotLoggedIn.
 */
using System;
using CodeStage.AntiCheat.ObscuredTypes;

public class FacebookSession
{
    private const string LegacyFacebookLoginStatusKey = "Session.FacebookLoginStatusKey";
    private const string FacebookSessionStatusKey = "FacebookSessionStatusKey";

    public event Action InvalidSessionDidOpen;

    public enum StatusType
    {
        NotLoggedIn = 0,
        LoggedIn = 1
    }

    private StatusType _status;
    public StatusType Status
    {
        get { return _status; }
        set { _status = value; }
    }

    public bool IsLoggedIn
    {
        get { return Status == StatusType.LoggedIn; }
    }

    public bool ShouldMigrate;
    private bool _hasRefreshedToken;

    public FacebookSession()
    {
        Session.Instance.SessionDidOpen += SessionDidOpen;
        Session.Instance.WillLogOut += WillLogOut;
    }

    public void SessionDidOpen()
    {
        // Web builds, and a stored status that is not logged in, skip all SDK work.
        if(Global.Platform == Platform.Web) {
            return;
        } else if(! IsLoggedIn) {
            return;
        }
        
        FacebookManager.Init(delegate(bool success) {
            if(FacebookManager.IsLoggedIn()) {
                LocalFacebookUser.Instance.Fetch(false, delegate(ModelResponse response) {
                });
            } else if(! _hasRefreshedToken && NetworkUtility.IsNetworkReachable()) {
                FacebookManager.RefreshToken(delegate {
                    _hasRefreshedToken = true;

                    if(FacebookManager.IsLoggedIn()) {
                        LocalFacebookUser.Instance.Fetch(false, delegate(ModelResponse response) {
                        });
                    } else if(InvalidSessionDidOpen != null) {
                        InvalidSessionDidOpen();
                    }
                });
            }
        });
    }

    public void WillLogOut()
    {
        // SignOut saves NotLoggedIn, then Reset deletes that key, so the next Load finds no key
        // and runs the legacy conversion.
        SignOut();
        Reset();
    }



    
    /*
     *  Loading / Saving / Resetting 
     */

    public void Load()
    {
        if(! ObscuredPrefs.HasKey(FacebookSessionStatusKey)) {
            ConvertFromLegacyStatus();
        } else {
            Status = (StatusType)ObscuredPrefs.GetInt(FacebookSessionStatusKey);
        }
    }

    private void ConvertFromLegacyStatus()
    {
        // Only a stored value equal to LoggedIn (1) migrates as logged in; any other value becomes
        // NotLoggedIn.
        int legacyStatus = ObscuredPrefs.GetInt(LegacyFacebookLoginStatusKey);
        if(legacyStatus == (int)StatusType.LoggedIn) {
            Status = StatusType.LoggedIn;
        } else {
            Status = StatusType.NotLoggedIn;
        }

        // Saves under the new key before deleting the old one, so later loads read the new key and
        // the migration does not repeat.
        Save();
        ObscuredPrefs.DeleteKey(LegacyFacebookLoginStatusKey);
    }

    public void Save()
    {
        ObscuredPrefs.SetInt(FacebookSessionStatusKey, (int)Status);
    }

    public void Reset()
    {
        ObscuredPrefs.DeleteKey(FacebookSessionStatusKey);
    }




    /*
     *  Public 
     */

    public void Login(Action<ModelResponse, bool> completion)
    {
        // On native platforms a stored logged-in status returns success at once, with wasCancelled
        // false; on web every call goes through the manager.
        if(Status == StatusType.LoggedIn && Global.Platform != Platform.Web) {
            completion(ModelResponse.Success, false);
            return;
        }

        FacebookManager.Login(delegate(ModelResponse loginResponse, bool wasCancelled) {
            if(loginResponse.IsSuccess) {
                // The status becomes LoggedIn only if the profile fetch also succeeds. A failed
                // fetch or login sets NotLoggedIn without saving, so the stored value stays as it
                // was.
                LocalFacebookUser.Instance.Fetch(true, delegate(ModelResponse fetchResponse) {
                    if(fetchResponse.IsSuccess) {
                        Status = StatusType.LoggedIn;
                        Save();
                    } else {
                        Status = StatusType.NotLoggedIn;
                    }

                    completion(fetchResponse, wasCancelled);
                });
            } else {
                Status = StatusType.NotLoggedIn;
                completion(loginResponse, wasCancelled);
            }
        });
    }

    public void SignOut()
    {
        if(Global.Platform != Platform.Web) {
            FacebookManager.Logout();
        }
        Status = StatusType.NotLoggedIn;
        // Clears the cached Facebook user and saves NotLoggedIn on every platform.
        LocalFacebookUser.Clear();
        Save();
    }
}
