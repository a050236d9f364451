/*
 * Tracks network reachability through the Android connectivity check. It raises
 * ReachabilityDidChange when the value checked before a URL request differs from the cached one.
 */
using System;

public static class NetworkUtility
{
    static bool _cachedReachability;

    public static event Action ReachabilityDidChange;

    /// <summary>
    /// Runs on first use of the class; from then on every URLClient.RequestWillStart refreshes the
    /// cache.
    /// </summary>
    static NetworkUtility()
    {
        _cachedReachability = true;
        URLClient.RequestWillStart += URLRequestWillStart;
    }

    /// <summary>
    /// Updates the cache without raising the event, so a change first seen here is not reported by
    /// the next request.
    /// </summary>
    public static bool IsNetworkReachable()
    {
        _cachedReachability = GetReachablility();
        return _cachedReachability;
    }

    public static void URLRequestWillStart()
    {
        bool reachable = GetReachablility();
        if (_cachedReachability != reachable)
        {
            _cachedReachability = reachable;
            if (ReachabilityDidChange != null)
            {
                ReachabilityDidChange();
            }
        }
    }

    #region Platform-Specific Code
    private static bool GetReachablility()
    {
        return NetworkConnectivityAndroid.IsNetworkReachable();
    }
    #endregion
}
