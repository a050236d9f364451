/// <summary>
/// Reports network reachability by delegating to the Android implementation, with no platform
/// check.
/// </summary>
public static class NetworkConnectivity
{
  public static bool IsNetworkReachable()
  {
    return NetworkConnectivityAndroid.IsNetworkReachable();
  }
}
