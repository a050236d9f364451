/*
 * Keeps a single ad-free flag up to date. It recomputes the flag from the paid-build flag, the
 * device status and the local user status whenever a session opens, a login, signup, logout or
 * purchase check completes, or an ad-free notification arrives. Init subscribes to those sources
 * once; later calls return early. After login or signup the checker may query the server and the
 * purchase manager, and it arms a flag so that the finished purchase check can offer to redeem a
 * device-level ad-free purchase. Listeners learn of changes through the AdFreeChanged
 * notification.
 */
using System;

public class AdFreeChecker
{
    private bool _wasAdFreeBeforeCheckingAPI;
    private bool _isInited;
    private bool _shouldPromptToAttachAdFreeToAPI;
    /// <summary>
    /// Stays null until the first calculation, so the first assignment always posts a notification,
    /// even when the result is false.
    /// </summary>
    private bool? _isAdFree;
    
    
    public AdFreeChecker()
    {
    }

    public void Init()
    {
        if(_isInited) {
            return;
        }
        _isInited = true;

        Session.Instance.DidLogin += DidLogin;
        Session.Instance.DidSignUp += DidSignUp;
        Session.Instance.SessionDidOpen += SessionDidOpen;
        Session.Instance.DidLogOut += DidLogOut;

        AdFreeIAPManager.Instance.DidCompleteCheckForAdFree += DidCompleteCheckForIAPAdFree;
        NotificationCenter.Instance.AddListener(AdFreeChanged, NotificationType.LocalUserAdFreeChanged);
        NotificationCenter.Instance.AddListener(AdFreeChanged, NotificationType.DeviceAdFreeChanged);

        // Computes the starting value right after subscribing, so IsAdFree is current before any
        // event fires.
        CalculateIsAdFree();
    }

    public bool IsAdFree
    {
        get {
            return _isAdFree.HasValue ? _isAdFree.Value : false;
        }
        private set {
            // Skips the post only when a value already exists and is unchanged; for example, going
            // from null to false still posts once.
            if(_isAdFree == value && _isAdFree.HasValue) {
                return;
            }

            _isAdFree = value;
            NotificationCenter.Instance.PostNotification(NotificationType.AdFreeChanged);
        }
    }

    private void CalculateIsAdFree()
    {
        bool isAdFree = false;

        // Any one source granting no-ads is enough; the order only decides which check
        // short-circuits.
        if(Global.IsIOSPaidVersion) {
            isAdFree = true;
        } else if(DeviceAdFree == AdFreeStatus.NoAds) {
            isAdFree = true;
        } else if(LocalUserAdFree == AdFreeStatus.NoAds) {
            isAdFree = true;
        }

        IsAdFree = isAdFree;
    }


    private AdFreeStatus DeviceAdFree
    {
        get {
            // Both branches yield the device status, so this returns Device.Instance.AdFree
            // whatever the login state.
            if(! Session.Instance.IsLoggedIn && Device.Instance.AdFree == AdFreeStatus.NoAds) {
                return AdFreeStatus.NoAds;
            } else {
                return Device.Instance.AdFree;
            }
        }
    }

    private AdFreeStatus LocalUserAdFree
    {
        get {
            // Guests always count as having ads, whatever status is stored; for everyone else the
            // local user's stored status is returned.
            if(Session.Instance.IsGuest) {
                return AdFreeStatus.Ads;
            }

            if(! Session.Instance.IsLoggedIn && LocalUser.Instance.AdFree == AdFreeStatus.NoAds) {
                return AdFreeStatus.NoAds;
            } else {
                return LocalUser.Instance.AdFree;
            }
        }
    }

    public void AdFreeChanged(Notification note)
    {
        CalculateIsAdFree();
    }



    // Login / Signup

    public void DidLogin()
    {
        CalculateIsAdFree();
        // Once preferences are fetched, a user who still lacks server-side ad-free falls back to
        // the purchase check. If the device itself is ad-free, the prompt flag is armed first so
        // DidCompleteCheckForIAPAdFree can offer redemption.
        CheckAPIForAdFree(delegate {
            if(LocalUser.Instance.AdFree != AdFreeStatus.NoAds) {
                if(DeviceAdFree == AdFreeStatus.NoAds) {
                    _shouldPromptToAttachAdFreeToAPI = true;
                }

                CheckIAPForAdFree();
            }
        });
    }

    public void DidSignUp()
    {
        CalculateIsAdFree();
        if(DeviceAdFree == AdFreeStatus.NoAds) {
            _shouldPromptToAttachAdFreeToAPI = true;
        }

        CheckIAPForAdFree();
    }


    // Session Open / Logout

    public void SessionDidOpen()
    {
        CalculateIsAdFree();
        // Only registered users refresh preferences from the server, and nothing follows the fetch
        // here.
        if(Session.Instance.IsRegisteredUser) {
            CheckAPIForAdFree(delegate { });
        }
    }

    public void DidLogOut()
    {
        CalculateIsAdFree();
    }



    // IAP

    public void DidCompleteCheckForIAPAdFree()
    {
        // Offers redemption only when a login or signup armed the flag and the device is still
        // ad-free. The flag is not cleared anywhere, so later purchase checks can prompt again.
        if(_shouldPromptToAttachAdFreeToAPI && DeviceAdFree == AdFreeStatus.NoAds) {
            AdFreeIAPManager.Instance.AlertForAdFreeRedeption();
        }

        CalculateIsAdFree();
    }


    // Private Helper Methods

    private void CheckAPIForAdFree(Action completion)
    {
        // Runs the completion after the fetch whether the response succeeded or failed.
        LocalUser.Instance.FetchPreferences(delegate(ModelResponse response) {
            completion();
        });
    }

    private void CheckIAPForAdFree()
    {
        AdFreeIAPManager.Instance.CheckForAdFree(delegate(bool isPurchased) {
            // this is a no-op method
        });
    }
}
