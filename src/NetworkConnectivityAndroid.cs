using UnityEngine;

/// <summary>
/// The device's network reachability on Android.
/// </summary>
public static class NetworkConnectivityAndroid
{
  public static bool IsNetworkReachable()
  {
    return Application.internetReachability != NetworkReachability.NotReachable;
  }
}
