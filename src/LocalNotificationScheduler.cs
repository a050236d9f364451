/*
 * Schedules local reminders that a match waiting on the player's turn will expire in two days or
 * one day. ScheduleLocalNotifications walks those matches and runs steps that share the instance
 * fields. SetDateTimesUsingMatch stores the match and its last update time, and
 * IsAllowedToCreateMessage filters. CreateFireDateAndMessage and PackageAndSendLocalNotification
 * then build the notification and hand it off. The fields are overwritten for each match, so the
 * steps must run in this order within one iteration.
 */
using System;
using System.Collections;

public class LocalNotificationScheduler
{
	private const int MaxDaysForGameToExpire = 7;
	
	private static LocalNotificationScheduler _instance;
	private static object _syncRoot = new object();
	
	private string _message;
	private DateTime _fireDate;
	private int _daysPassedSinceLastPlayed;
	private MultiplayerMatch _match;
	
	private int OneDayBeforeGameExpries {
		get {
			return 6;
		}
	}
	
	private int TwoDaysBeforeGameExpries {
		get {
			return 5;
		}
	}

	public static LocalNotificationScheduler Instance {
		get {
			if (_instance == null) {
				lock (_syncRoot) {
					if (_instance == null) {
						_instance = new LocalNotificationScheduler();
					}
				}
			}
			return _instance;
		}
	}

	public void ScheduleLocalNotifications()
	{
		if (!Device.Instance.PushNotificationPreferences.AreEnabled) { return; }
		
		foreach (MultiplayerMatch match in LocalUser.Instance.MyTurnMultiplayerMatches) {
			SetDateTimesUsingMatch(match);
			
			if (IsAllowedToCreateMessage()) {
				CreateFireDateAndMessage();
				PackageAndSendLocalNotification();
			}
		}
	}	
	
	private void SetDateTimesUsingMatch(MultiplayerMatch match)
	{
		_match = match;
		
		// With no update date the fire date is now, giving zero days passed, and
		// IsAllowedToCreateMessage then rejects the match anyway.
		_fireDate = DateTime.Now;
		if (_match.updatedDate.HasValue) {
			_fireDate = _match.updatedDate.Value.ToLocalTime();
		}
		
		TimeSpan daysDifference = DateTime.Now - _fireDate;
		// Days counts only whole days, so 5 days 23 hours gives 5.
		_daysPassedSinceLastPlayed = daysDifference.Days;
	}
		
	private bool IsAllowedToCreateMessage()
	{
		DateTime? nullableUpdatedDate = _match.updatedDate;
		
		// Updated date is null
		if (!nullableUpdatedDate.HasValue) {
			return false;
		}
		
		// Game is inactive
		if (!MultiplayerMatch.IsActiveStatus(_match.status)) {
			return false;
		}
		
		// Too late to create notification		
		if (_daysPassedSinceLastPlayed > OneDayBeforeGameExpries) {
			return false;
		}
		
		return true;
	}
		
	private void CreateFireDateAndMessage()
	{
		// Under 5 days passed: fire at update plus 5 days (2 days left); 5 or 6: fire at update
		// plus 6 days. E.g. updated 3 days ago gives a reminder in 2 days.
		if (_daysPassedSinceLastPlayed < TwoDaysBeforeGameExpries) {
			_fireDate = _fireDate.AddDays(TwoDaysBeforeGameExpries);
			_message = string.Format("Your game with {0} will expire in 2 days. Play now!", _match.OpponentUsername);
		}
		else {
			_fireDate = _fireDate.AddDays(OneDayBeforeGameExpries);
			_message = string.Format("Your game with {0} will expire in 1 day. Play now!", _match.OpponentUsername);			
		}
	}
	
	private void PackageAndSendLocalNotification()
	{
		// Too late to create notification
		if (_fireDate < DateTime.Now) {
			return;
		}
		
		Hashtable notificationHash = new Hashtable();
		notificationHash.Add("action", (int)PushNotification.Type.GameWillExpire);
		notificationHash.Add("match_uuid", _match.uuid);
		// Concatenating with an empty string turns the fire date into its default string form.
		notificationHash.Add("datestamp", string.Empty + _fireDate);
		
		notificationHash.Add("tickerText", _message);
		notificationHash.Add("vibrate", Device.Instance.PushNotificationPreferences.IsVibrateOnString);
		notificationHash.Add("sound", Device.Instance.PushNotificationPreferences.IsSoundOnString);
		notificationHash.Add("light", Device.Instance.PushNotificationPreferences.IsLightOnString);
		
		PushNotificationWrapper.Instance.ScheduleLocalNotification(
			_fireDate, "Your game will expire soon",
			_message, _message, "notification01.caf",
			notificationHash);
	}
}
