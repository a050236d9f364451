/// <summary>
/// Callback receiving a single Notification object.
/// </summary>
public delegate void OnNotificationDelegate(Notification note);
