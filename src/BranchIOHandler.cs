/*
 * Starts a Branch deep-link session, keeps the received link in the static DeepLink property and
 * posts InviteReceivedFromBranch when one arrives. The object survives scene loads. The link is
 * cleared whenever AppController raises AppWillClose, which happens only for registered users.
 */
using System;
using System.Collections;
using com.branchmetrics;
using UnityEngine;

public class BranchIOHandler : MonoBehaviour {

    public Action BranchIOInitComplete;

    static BranchUniversalObject _params;
    public static BranchUniversalObject DeepLink {
        get {
            return _params;
        }
    }
    void Awake () {
        DontDestroyOnLoad(gameObject);
    }

    void Start () {
        com.branchmetrics.Branch.initSession(OnBranchIOInit);
        StartCoroutine(AddListeners());
    }

    IEnumerator AddListeners () {
        // AppController may not exist yet, so the subscription waits for its Instance.
        yield return new WaitUntil(() => AppController.Instance != null);
        AppController.Instance.AppWillClose += Clear;
    }

    void OnDestroy () {
        if (AppController.Instance != null) {
            AppController.Instance.AppWillClose -= Clear;
        }
    }

    void Clear () {
        _params = null;
    }

    void OnBranchIOInit (BranchUniversalObject universalObject, 
        BranchLinkProperties linkProperties, string error) {
        // A null object with an empty error does nothing, leaving any earlier link in place.
        if (universalObject != null) {
            _params = universalObject;
            NotificationCenter.Instance.PostNotification(NotificationType.InviteReceivedFromBranch);
            
        }
        else if (!string.IsNullOrEmpty(error)) {
            Melvenex.Assert.Fail("Branch.io error: " + error);
        }
    }
}
