using System.Collections.Generic;
using System.Collections;

using System;

/// <summary>
/// Routes incoming push and local notifications to the out-of-app or in-app handler and updates the
/// badge and local notifications on pause and quit.
/// </summary>
public class PushNotificationReceiptHandler : UnityEngine.MonoBehaviour
{
	public static PushNotificationReceiptHandler Instance;

	/// <summary>
	/// Public so the home screen can tell that the app was opened from a notification and check it
	/// only once.
	/// </summary>
	public bool openedFromPushNotification = false;
	bool _receivedPushNotificationOutOfApp = false;
	
	string _cachedPushNotificationDateTimeAsString;
	
	public void Awake()
	{
		Instance = this;
	}
	
	public void OnDestroy()
	{
		Instance = null;
	}

	public void Start ()
	{
		if(Session.Instance.IsRegisteredUser)
		{
			EnableNotificationEvents();
		}
		else
		{
			DisableNotificationEvents();
		}

		// Any notification delivered during launch is treated as out-of-app; after half a second
		// the flag is cleared so later ones count as in-app.
		AutoInstantiatingSingleton<CoroutineProxy>.Instance.DelayedLambda(0.5f, () => 
			{
				_receivedPushNotificationOutOfApp = false;
			});
		
		OnAppOpen();
	}
	
	void EnableNotificationEvents()
	{
		PushNotificationWrapper.Instance.EnableEvents();
		PushNotificationWrapper.Instance.EnableLocalNotificationEvents();
		
		/*	On Android when a PN is received while the app is open 'AndroidNotificationReceived' is triggered
			On Android when a PN is received while the app is closed. 'CheckForNotifications' is called in app launch, but will NOT trigger 'AndroidNotificationReceived'
         */
		
		/*	On iOS when a remote notification or local notification are received while the app is open 'IOSInAppNotificationReceived' is triggered
			On iOS when a remote or local notification are received while the app is closed 'CheckForNotifications' is called in app launch and triggers 'IOSOutOfAppNotificationReceived' or 'IOSOutOfAppLocalNotificationReceived'
		*/
		
		PushNotificationWrapper.Instance.AndroidNotificationReceived += AndroidNotificationReceivedEventHandler;
		
		PushNotificationWrapper.Instance.IOSInAppNotificationReceived += IOSInAppNotificationReceivedEventHandler;
		PushNotificationWrapper.Instance.IOSOutOfAppNotificationReceived += IOSOutOfAppNotificationReceivedEventHandler;
		PushNotificationWrapper.Instance.IOSOutOfAppLocalNotificationReceived += IOSOutOfAppLocalNotificationReceivedEventHandler;

		_receivedPushNotificationOutOfApp = true;
		// Set before these checks, and the handlers above attached before them, because on launch
		// they can fire the out-of-app handlers synchronously.
		PushNotificationWrapper.Instance.CheckForNotifications();
		PushNotificationWrapper.Instance.CheckForLocalNotifications();
	}
	
	void DisableNotificationEvents()
	{
		PushNotificationWrapper.Instance.DisableEvents();
		PushNotificationWrapper.Instance.DisableLocalNotificationEvents();
		
		PushNotificationWrapper.Instance.CancelAllPushNotifications();
		
		PushNotificationWrapper.Instance.AndroidNotificationReceived -= AndroidNotificationReceivedEventHandler;
		
		PushNotificationWrapper.Instance.IOSInAppNotificationReceived -= IOSInAppNotificationReceivedEventHandler;
		PushNotificationWrapper.Instance.IOSOutOfAppNotificationReceived -= IOSOutOfAppNotificationReceivedEventHandler;
		PushNotificationWrapper.Instance.IOSOutOfAppLocalNotificationReceived -= IOSOutOfAppLocalNotificationReceivedEventHandler;
	}
	
	public void OnApplicationPause(bool paused)
	{
		// Skipped during a purchase because the store overlay pauses the app and must not tear
		// down notification handling.
		if (AdFreeIAPManager.Instance.IsCurrentlyPurchasing) {
			return;
		}
		if(paused)
		{
			OnAppClose();
			DisableNotificationEvents();
		}
		else
		{
			EnableNotificationEvents();
			
			AutoInstantiatingSingleton<CoroutineProxy>.Instance.DelayedLambda(0.5f, () => 
				{
					_receivedPushNotificationOutOfApp = false;
				});
			
			OnAppOpen();
		}
	}

	public void OnApplicationQuit()
	{
		OnAppClose();
		PushNotificationWrapper.Instance.DisableRegisterEvents();
		DisableNotificationEvents();
	}
	
	void OnAppOpen()
	{
		PushNotificationWrapper.Instance.ClearAllLocalNotifications();
	}
	
	void OnAppClose()
	{
		// The badge is zeroed first so it stays at zero when there is no match list to count.
		EtceteraWrapper.SetBadgeCount(0);
		if(IsMultiplayerAndHasMultiplayerMatches())
		{
			EtceteraWrapper.SetBadgeCount(LocalUser.Instance.MyTurnMultiplayerMatches.Count);
			LocalNotificationScheduler.Instance.ScheduleLocalNotifications();
		}
	}
	
	bool IsMultiplayerAndHasMultiplayerMatches()
	{
		if(!Session.Instance.IsRegisteredUser) return false;
		// A non-null list with no entries still passes, which sets the badge to 0 and still
		// schedules local notifications.
		if(LocalUser.Instance.MyTurnMultiplayerMatches == null) return false;
		
		return true;
	}
	
	public void HandleLaunchPushNotification(Dictionary<string, object> notification)
	{
		OutOfAppNotificationHandler handler = new OutOfAppNotificationHandler();
		handler.HandleNotification(notification);
	}
	
	public void HandleInAppNotification(Dictionary<string, object> notification)
	{
		InAppNotificationHandler handler = new InAppNotificationHandler();
		handler.HandleNotification(notification);
	}
	
	void AndroidNotificationReceivedEventHandler(Dictionary<string, object> dictJSON)
	{
		HandleReceivedNotification(dictJSON);
	}
	
	//on iOS this signals a Remote Notification is sent, but the app is in focus
	void IOSInAppNotificationReceivedEventHandler(IDictionary iDictJSON)
	{
		_receivedPushNotificationOutOfApp = false;
		IOSNotificationReceived(iDictJSON);
	}
	
	//on iOS this signals a Remote Notification is sent, but the app is not in focus
	void IOSOutOfAppNotificationReceivedEventHandler(IDictionary iDictJSON)
	{
		_receivedPushNotificationOutOfApp = true;
		IOSNotificationReceived(iDictJSON);
	}
	
	//on iOS this signals a local notification is sent, but the app is not open
	void IOSOutOfAppLocalNotificationReceivedEventHandler(IDictionary iDictJSON)
	{
		_receivedPushNotificationOutOfApp = true;
		IOSNotificationReceived(iDictJSON);
	}
	
	void IOSNotificationReceived(IDictionary iDictJSON)
	{
		if(iDictJSON == null) return;
		Dictionary<string, object> dictJSON = GetDictionaryFromIDictionary(iDictJSON);
		HandleReceivedNotification(dictJSON);
	}
	
	void HandleReceivedNotification(Dictionary<string, object> dictJSON)
	{
		if(dictJSON == null) return;

		string dateStamp = null;
		dictJSON.GetValueIfExists("datestamp", ref dateStamp);
		if(IsAllowedToHandlePushNotification(dateStamp))
		{
			// Remembers the newest datestamp handled so a repeated or older notification is
			// dropped.
			_cachedPushNotificationDateTimeAsString = dateStamp;
			HandlePushNotification(dictJSON);
		}
	}

	bool IsAllowedToHandlePushNotification(string dateStamp)
	{
		DateTime dateStampAsDateTime;
		// A missing or unparsable datestamp is never handled; with nothing cached the comparison
		// is against DateTime.MinValue, so the first valid one passes.
		if(DateTime.TryParse(dateStamp, out dateStampAsDateTime))
		{
			DateTime cachedDateTimeAsDateTime;
			DateTime.TryParse(_cachedPushNotificationDateTimeAsString, out cachedDateTimeAsDateTime);
			return dateStampAsDateTime > cachedDateTimeAsDateTime;
		}

		return false;
	}

	void HandlePushNotification(Dictionary<string, object> dictJSON)
	{
		if(_receivedPushNotificationOutOfApp)
		{
			//This is so we know to only check the push notification once when we get to the home screen.
			//This happens because the local/remote notification count as opening the app as well
			openedFromPushNotification = true;
			
			//The delay here is necessary because on iOS sometimes this can be called at the instant the game launches and the VC Manager may not be ready yet for the handler to create a view controller and attempt to present it.
			AutoInstantiatingSingleton<CoroutineProxy>.Instance.DelayedLambda(0.5f, () => 
				{
					HandleLaunchPushNotification(dictJSON);
				});
			
			// Cleared at once so only the first notification of a launch takes the out-of-app
			// path.
			_receivedPushNotificationOutOfApp = false;
		}
		else
		{
			HandleInAppNotification(dictJSON);
		}
	}

	Dictionary<string, object> GetDictionaryFromIDictionary(System.Collections.IDictionary iDictJSON)
	{
		Dictionary<string, object> dictJSON = null;
		
		//In the handledRemoteNotification() the dictionary is wrapped around a "aps" key at the top level (boo),
		//so we have check for a "userInfo" key instead of getting the contents of the entire dictionary
		
		if(iDictJSON.Contains("userInfo"))
		{
			// Yields null when "userInfo" is not a Dictionary<string, object>, and the caller then
			// ignores the notification.
			dictJSON = iDictJSON["userInfo"] as Dictionary<string, object>;
		}
		else
		{
			dictJSON = new Dictionary<string, object>();
			foreach (DictionaryEntry entry in iDictJSON)
			{
				// The cast throws if any key is not a string.
				dictJSON.Add((string)entry.Key, entry.Value);
			}
			if(dictJSON.Count <= 0) return null;
		}

		return dictJSON;
	}
}
