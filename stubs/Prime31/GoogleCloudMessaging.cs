// Stand-in for Prime31's Google Cloud Messaging plugin: registers with a token made from the device id and delivers typed pushes.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Prime31
{
	public static class GoogleCloudMessagingManager
	{
		public static event Action<string> registrationSucceededEvent;
		public static event Action<string> registrationFailedEvent;
		public static event Action<Dictionary<string, object>> notificationReceivedEvent;

		static readonly List<Dictionary<string, object>> _waiting = new List<Dictionary<string, object>>();

		/// <summary>
		/// The device receives a push (the typed `push JSON` line); call on the main thread. While
		/// nothing listens (the app is in the background) it waits for checkForNotifications.
		/// </summary>
		public static void Deliver(Dictionary<string, object> notification)
		{
			if (notificationReceivedEvent != null) notificationReceivedEvent(notification);
			else _waiting.Add(notification);
		}

		internal static void Registered(string registrationId) { if (registrationSucceededEvent != null) registrationSucceededEvent(registrationId); }

		internal static void DeliverWaiting()
		{
			var waiting = _waiting.ToArray();
			_waiting.Clear();
			foreach (var notification in waiting)
			{
				if (notificationReceivedEvent != null) notificationReceivedEvent(notification);
			}
		}
	}

	public static class GoogleCloudMessaging
	{
		public static void register(string gcmSenderId)
		{
			string token = "gcm-" + SystemInfo.deviceUniqueIdentifier;
			UnityEngine.Handset.Show("push registered " + token);
			BlankAd.Later(() => GoogleCloudMessagingManager.Registered(token));
		}

		public static void unRegister() { UnityEngine.Handset.Show("push unregistered"); }

		public static void checkForNotifications() { GoogleCloudMessagingManager.DeliverWaiting(); }

		public static void cancelAll() { UnityEngine.Handset.Show("push notifications cleared"); }
	}
}
