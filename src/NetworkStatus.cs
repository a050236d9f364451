/// <summary>
/// Outcome that a SuccessfulCompletionCallback reports for an asynchronous request.
/// </summary>
public enum NetworkStatus
{
	Success,
	Failed,
	TimedOut
}
