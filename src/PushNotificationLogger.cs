/*
 * Turns push registration and push-token lifecycle events into analytics events. SubscribeToEvents
 * attaches one handler per event, and each handler reports a fixed event key with the current
 * platform string and an attempt, succeed or fail action. Registration events map to
 * PushNotificationRegister, token posting to PostPushToken and token clearing to ClearPushToken.
 */
using UnityEngine;

public class PushNotificationLogger
{
	private const string PushNotificationLoggerKey = "push-notification";

	/// <summary>
	/// Each call adds the handlers again, so calling it twice reports every event twice. It must
	/// run before the wrapper and preferences raise their events for those events to be logged.
	/// </summary>
	public void SubscribeToEvents()
	{
		PushNotificationWrapper.Instance.WillRegisterForPushNotifications += WillRegisterForPushNotificationsEventHandler;
		PushNotificationWrapper.Instance.DidRegisterForPushNotifications += DidRegisterForPushNotificationsEventHandler;
		PushNotificationWrapper.Instance.DidFailToRegisterForPushNotifications += DidFailToRegisterForPushNotificationsEventHandler;
		// Token post and clear events come from the device's push preferences rather than from the
		// wrapper.
		Device.Instance.PushNotificationPreferences.WillPostPushToken += WillPostPushTokenEventHandler;
		Device.Instance.PushNotificationPreferences.DidPostPushToken += DidPostPushTokenEventHandler;
		Device.Instance.PushNotificationPreferences.DidFailToPostPushToken += DidFailToPostPushTokenEventHandler;
		Device.Instance.PushNotificationPreferences.WillClearPushToken += WillClearPushTokenEventHandler;
		Device.Instance.PushNotificationPreferences.DidClearPushToken += DidClearPushTokenEventHandler;
		Device.Instance.PushNotificationPreferences.DidFailToClearPushToken += DidFailToClearPushTokenEventHandler;
	}

	private void WillRegisterForPushNotificationsEventHandler ()
	{
		// The platform value is one of Android, iOS, WebGL, WebPlayer or Unknown, read from
		// Application.platform at the time of the event.
		AnalyticsManager.Instance.TrackEvent(AnalyticsKey.PushNotificationRegister,
			AnalyticsKey.Platform, Global.PlatformString,
			AnalyticsKey.Action, AnalyticsKey.ActionAttempt);
	}

	/// <summary>
	/// The registration id passed in is not included in the analytics event.
	/// </summary>
	private void DidRegisterForPushNotificationsEventHandler(string id)
	{
		AnalyticsManager.Instance.TrackEvent(AnalyticsKey.PushNotificationRegister,
			AnalyticsKey.Platform, Global.PlatformString,
			AnalyticsKey.Action, AnalyticsKey.ActionSucceed);
	}

	/// <summary>
	/// Failure handlers take no arguments, so no error detail reaches analytics.
	/// </summary>
	private void DidFailToRegisterForPushNotificationsEventHandler ()
	{
		AnalyticsManager.Instance.TrackEvent(AnalyticsKey.PushNotificationRegister,
			AnalyticsKey.Platform, Global.PlatformString,
			AnalyticsKey.Action, AnalyticsKey.ActionFail);
	}

	private void WillPostPushTokenEventHandler ()
	{
		AnalyticsManager.Instance.TrackEvent(AnalyticsKey.PostPushToken,
			AnalyticsKey.Platform, Global.PlatformString,
			AnalyticsKey.Action, AnalyticsKey.ActionAttempt);
	}

	private void DidPostPushTokenEventHandler ()
	{
		AnalyticsManager.Instance.TrackEvent(AnalyticsKey.PostPushToken,
			AnalyticsKey.Platform, Global.PlatformString,
			AnalyticsKey.Action, AnalyticsKey.ActionSucceed);
	}

	private void DidFailToPostPushTokenEventHandler ()
	{
		AnalyticsManager.Instance.TrackEvent(AnalyticsKey.PostPushToken,
			AnalyticsKey.Platform, Global.PlatformString,
			AnalyticsKey.Action, AnalyticsKey.ActionFail);
	}

	private void WillClearPushTokenEventHandler ()
	{
		AnalyticsManager.Instance.TrackEvent(AnalyticsKey.ClearPushToken,
			AnalyticsKey.Platform, Global.PlatformString,
			AnalyticsKey.Action, AnalyticsKey.ActionAttempt);
	}

	private void DidClearPushTokenEventHandler ()
	{
		AnalyticsManager.Instance.TrackEvent(AnalyticsKey.ClearPushToken,
			AnalyticsKey.Platform, Global.PlatformString,
			AnalyticsKey.Action, AnalyticsKey.ActionSucceed);
	}

	private void DidFailToClearPushTokenEventHandler ()
	{
		AnalyticsManager.Instance.TrackEvent(AnalyticsKey.ClearPushToken,
			AnalyticsKey.Platform, Global.PlatformString,
			AnalyticsKey.Action, AnalyticsKey.ActionFail);
	}
}
