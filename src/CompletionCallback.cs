/// <summary>
/// Parameterless void delegate used as a completion notice.
/// </summary>
public delegate void CompletionCallback();
