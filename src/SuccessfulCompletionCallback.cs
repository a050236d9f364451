/// <summary>
/// Callback that receives a request's outcome as a NetworkStatus.
/// </summary>
public delegate void SuccessfulCompletionCallback(NetworkStatus status);
