using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using Prime31;

#region Helpers

#if (UNITY_IPHONE || UNITY_ANDROID) // Add notification support for iOS & Android
public class PushNotificationWrapper
{
#elif UNITY_BLACKBERRY // Add notification support for BlackBerry
public class PushNotificationWrapper
{
#else // All other platforms
public class PushNotificationWrapper
{
#endif

    public const string AndroidScheduledNotificationKeys = "AndroidScheduledNotificationKeys";

    #region Events

    #region Android

    public event System.Action<Dictionary<string,object>> AndroidNotificationReceived;
    
    #endregion

    #region iOS
    
    public event System.Action<IDictionary> IOSInAppNotificationReceived;
    public event System.Action<IDictionary> IOSOutOfAppNotificationReceived;
    public event System.Action<IDictionary> IOSOutOfAppLocalNotificationReceived;
    
    #endregion

    public event System.Action WillRegisterForPushNotifications;
    public event System.Action<string> DidRegisterForPushNotifications;
    public event System.Action DidFailToRegisterForPushNotifications;
    
    #endregion

    #region Class Data

    private static PushNotificationWrapper _instance; 
    private static readonly object _syncRoot = new object();

    public static PushNotificationWrapper Instance {
        get {
            if (_instance == null) {
                lock (_syncRoot) {
                    if (_instance == null) {
                        _instance = new PushNotificationWrapper();
                    }
                }
            }
            return _instance;
        }
    }

    #endregion
    
    public void Register(IOSRemoteNotificationType iosTypes = IOSRemoteNotificationType.None) {
        if (WillRegisterForPushNotifications != null) {
            WillRegisterForPushNotifications();
        }
        
        GoogleCloudMessaging.register("YOUR_GCM_SENDER_ID");
    }  

    public void UnRegister() {
        GoogleCloudMessaging.unRegister();
    }

    public void CheckForNotifications() {
        GoogleCloudMessaging.checkForNotifications();
    }
    
    public void CheckForLocalNotifications() {}
    
    
    /// <summary>
    /// Returns the enabled remote notification types. Use this method instead of directly querying <see cref="UnityEngine.iOS.NotificationServices.enabledRemoteNotificationTypes"/>.
    /// </summary>
    /// <returns>The remote notification types enabled in the application by the user.</returns>
    public IOSRemoteNotificationType GetEnabledRemoteNotificationTypes()
    {
        // Just return the defaults.
        return IOSRemoteNotificationType.None;
    }

    public void ScheduleLocalNotification(DateTime fireDate, string title, string subtitle, string tickerText, string soundName, System.Collections.IDictionary userInfo) {
        List<int> scheduledNotificationKeys = ExistingScheduledNotificationKeys();

        // First, get the time from now till the fire date.
        TimeSpan difference = fireDate - DateTime.Now;
        long delayInSeconds = (long)difference.TotalSeconds;

        AndroidNotificationConfiguration notificationData = 
            new AndroidNotificationConfiguration(delayInSeconds, title, subtitle, tickerText);
        
        // Save some state you could need on click
        notificationData.extraData = MiniJSON.Json.Serialize(userInfo); 
        int generatedUID = EtceteraAndroid.scheduleNotification(notificationData);

        scheduledNotificationKeys.Add(generatedUID);
        SaveExistingScheduledNotificationKeys(scheduledNotificationKeys);
    }

    public void ClearAllLocalNotifications() {
        EtceteraAndroid.cancelAllNotifications();
        List<int> scheduledNotificationKeys = ExistingScheduledNotificationKeys();
        foreach (int uid in scheduledNotificationKeys) {
            EtceteraAndroid.cancelNotification(uid);
        }
        SaveExistingScheduledNotificationKeys(null);
    }

    private List<int> ExistingScheduledNotificationKeys() {
        List<int> keys = new List<int>();
        string keyString = CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetString(AndroidScheduledNotificationKeys);
        if (!string.IsNullOrEmpty(keyString)) {
            try {
                string[] keySubstrings = keyString.Split(new char[] {','});
                foreach (string keySubstring in keySubstrings) {
                    keys.Add(Convert.ToInt32(keySubstring));
                }
            } catch {}
        }
        return keys;
    }

    private void SaveExistingScheduledNotificationKeys(List<int> keys) {
        if (keys == null || keys.Count == 0) {
            CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.DeleteKey(AndroidScheduledNotificationKeys);
            return;
        }
        StringBuilder keyString = new StringBuilder();
        for (int i = 0; i < keys.Count; i++) {
            int key = keys[i];
            keyString.Append(key.ToString());
            if (i < keys.Count - 1) {
                keyString.Append(",");
            }
        }
        CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetString(AndroidScheduledNotificationKeys, keyString.ToString());
    }

    #region Event Handling
    public void EnableRegisterEvents() {
        GoogleCloudMessagingManager.registrationSucceededEvent += RegisterSucceededEventHandler;
        GoogleCloudMessagingManager.registrationFailedEvent += RegisterFailedEventHandler;
    }
    
    public void DisableRegisterEvents() {
        GoogleCloudMessagingManager.registrationSucceededEvent -= RegisterSucceededEventHandler;
        GoogleCloudMessagingManager.registrationFailedEvent -= RegisterFailedEventHandler;
    }
    
    public void EnableEvents() {
        GoogleCloudMessagingManager.notificationReceivedEvent += NotificationReceivedEventHandler;
    }
    
    public void DisableEvents() {
        GoogleCloudMessagingManager.notificationReceivedEvent -= NotificationReceivedEventHandler;
    }
    
    public void EnableLocalNotificationEvents() {}
    
    public void DisableLocalNotificationEvents() {}

    #endregion

    #region Helper Methods

    public void CancelAllPushNotifications() {
        GoogleCloudMessaging.cancelAll();
    }

    #region Event Handler
    
    #region Android
    
    private void NotificationReceivedEventHandler(Dictionary<string,object> dictJSON) {
        if (AndroidNotificationReceived != null) {
            AndroidNotificationReceived(dictJSON);
        }
    }
    
    #endregion

    #region iOS
    
    private void NotificationReceivedInAppEventHandler(System.Collections.IDictionary dictJSON) {
        if (IOSInAppNotificationReceived != null) {
            IOSInAppNotificationReceived(dictJSON);
        }
    }
    
    private void NotificationReceivedAtLaunchEventHandler(System.Collections.IDictionary dictJSON) {
        if (IOSOutOfAppNotificationReceived != null) {
            IOSOutOfAppNotificationReceived(dictJSON);
        }
    }
    
    /// <summary>
    /// This is fired when a local notification is received while the app is out of app
    /// </summary>
    /// <param name="dictJSON">The notification data.</param>
    private void LocalNotificationReceivedAtLaunchEventHandler(System.Collections.IDictionary dictJSON) {
        if (IOSOutOfAppLocalNotificationReceived != null) {
            IOSOutOfAppLocalNotificationReceived(dictJSON);
        }
    }

    #endregion
    
    private void RegisterSucceededEventHandler(string id) {
        if (DidRegisterForPushNotifications != null) {
            DidRegisterForPushNotifications(id);
        }
    }

    private void RegisterFailedEventHandler(string error) {
        Melvenex.Assert.Fail(string.Format("Push Notification Registration Error: {0}", error));
        if (DidFailToRegisterForPushNotifications != null) {
            DidFailToRegisterForPushNotifications();
        }
    }

    #endregion

    #endregion
    
    [System.Flags]
    public enum IOSRemoteNotificationType {
        None  = 0, // None of the above
        Badge = 1 << 0, // Badge <http://developer.apple.com/library/mac/documentation/UIKit/Reference/UIApplication_Class/Reference/Reference.html#//apple_ref/c/tdef/UIRemoteNotificationType>
        Sound = 1 << 1, // Sound <http://developer.apple.com/library/ios/DOCUMENTATION/UIKit/Reference/UIApplication_Class/Reference/Reference.html#//apple_ref/doc/c_ref/UIRemoteNotificationTypeSound>
        Alert = 1 << 2, // Alert <http://developer.apple.com/library/ios/DOCUMENTATION/UIKit/Reference/UIApplication_Class/Reference/Reference.html#//apple_ref/doc/c_ref/UIRemoteNotificationTypeAlert>
    }
}

#endregion
