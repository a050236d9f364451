/*
 * Holds this device's push notification settings (enabled, sound, vibrate, light) and syncs them
 * with the server through requests keyed by the device UDID. It also registers or clears the
 * device's push token. Setters raise HasChanged only on a real change, and a successful post
 * clears it. Values fetched from the server are written straight to the fields, so they don't
 * count as changes. Registration listens to the push wrapper's result events for one attempt, then
 * unsubscribes and posts the token, or null on failure; Unregister posts null. Outcomes are
 * reported through the Will, Did and DidFail events.
 */
using UnityEngine;
using LanroRia;
using System.Collections.Generic;
using System.Text;


public class PushNotificationPreferences
{
	public const string NotificationSettingsKey = "NotificationSettingsKey";
	
	public const string NotificationAPIKey = "preferences";
	public const string NotificationEnableKey = "enabled";
	public const string NotificationVibrateKey = "vibrate";
	public const string NotificationSoundKey = "sound";
	public const string NotificationLightKey = "light";
	
	/// <summary>
	/// Set by any setter that changes a value; Synchronize posts only while it is true, and a
	/// successful post callback resets it.
	/// </summary>
	public bool HasChanged;
	
	public event System.Action WillPostPushToken;
	public event System.Action DidPostPushToken;
	public event System.Action DidFailToPostPushToken;
	
	public event System.Action WillClearPushToken;
	public event System.Action DidClearPushToken;
	public event System.Action DidFailToClearPushToken;
	
	private bool _areEnabled = true;
	public bool AreEnabled
	{
		get { return _areEnabled; }
		set
		{
			// Assigning the same value leaves HasChanged untouched.
			if(_areEnabled == value) return;
			_areEnabled = value;
			HasChanged = true;
		}
	}
	
	private bool _isVibrateOn = true;
	public bool IsVibrateOn
	{
		get { return _isVibrateOn; }
		set
		{
			if(_isVibrateOn == value) return;
			_isVibrateOn = value;
			HasChanged = true;
		}
	}
	
	private bool _isSoundOn = true;
	public bool IsSoundOn
	{
		get { return _isSoundOn; }
		set
		{
			if(_isSoundOn == value) return;
			_isSoundOn = value;
			HasChanged = true;
		}
	}
	
	private bool _isLightOn = true;
	public bool IsLightOn
	{
		get { return _isLightOn; }
		set
		{
			if(_isLightOn == value) return;
			_isLightOn = value;
			HasChanged = true;
		}
	}

	/// <summary>
	/// The server takes these three settings as "1" or "0" strings, while enabled is sent as a
	/// bool; see ToDictionary.
	/// </summary>
	public string IsVibrateOnString { get { return BoolToNotificationString(_isVibrateOn); } }
	public string IsSoundOnString { get { return BoolToNotificationString(_isSoundOn); } }
	public string IsLightOnString { get { return BoolToNotificationString(_isLightOn); } }

	private string BoolToNotificationString(bool notificationType)
	{
		return notificationType ? "1" : "0";
	}

#region Fetch PushPreferences
	
	public void FetchAndRegisterIfNeeded()
	{
		// The fetch result is ignored: registration follows whenever AreEnabled is true, whether
		// from the server or from the value already held.
		Fetch((ModelResponse status) => 
		{
			if(AreEnabled)
			{
				Register();
			}
		});
	}
	
	private void Fetch(System.Action<ModelResponse> completion)
	{
		// Without a UDID no request is sent and the callback runs at once with Fail.
		if(string.IsNullOrEmpty(Device.Instance.UDID))
		{
			completion(ModelResponse.Fail);
			return;
		}
		
		Dictionary<string, object> postData = new Dictionary<string, object>();
		postData.Add("udid", Device.Instance.UDID);
		
		System.Action<JsonResponse> requestCompletion = 
			(JsonResponse response) => 
			{ 
				ModelResponse modelResponse = new ModelResponse(response);
				if (modelResponse.IsSuccess) 
				{
					// A successful response that lacks the preferences entry is still reported as
					// Fail, and the fields keep their values.
					if (response.Data != null && response.Data.ContainsKey(NotificationAPIKey))
					{	
						// A preferences value of another type becomes null here, which
						// UpdateWithDictionary ignores.
						Dictionary<string, object> preferencesDict = response.Data[NotificationAPIKey] as Dictionary<string, object>;
						UpdateWithDictionary(preferencesDict);
						completion(ModelResponse.Success);
						return;
					}
					
					completion(ModelResponse.Fail);
				}
				else
				{
					completion(modelResponse);
				}
			};

		OAuthRequest request = new OAuthRequest("getDevicePreferences", postData);
		Client.MakeRequest(request, requestCompletion);
	}

	private void UpdateWithDictionary(Dictionary<string, object> dict)
	{
		if(dict == null) return;

		// Writes the backing fields, not the properties, so server values don't set HasChanged;
		// enabled keeps its current value if the key is absent.
		dict.GetValueIfExists(NotificationEnableKey, ref _areEnabled);

		_isSoundOn = ConvertStringToBoolWithNotificationKeyFromDictionary(NotificationSoundKey, dict);
		_isVibrateOn = ConvertStringToBoolWithNotificationKeyFromDictionary(NotificationVibrateKey, dict);
		_isLightOn = ConvertStringToBoolWithNotificationKeyFromDictionary(NotificationLightKey, dict);
	}
	
	private bool ConvertStringToBoolWithNotificationKeyFromDictionary(string notificationkey, Dictionary<string, object> dict)
	{
		string notificationString = string.Empty;
		dict.GetValueIfExists(notificationkey, ref notificationString);
		// Only the exact string "0" turns a setting off; "1", an empty string or a missing key all
		// read as on.
		if(!string.IsNullOrEmpty(notificationString) && notificationString.Equals("0")) 
		{
			return false;
		}
		return true;
	}


#endregion

	public void Synchronize()
	{
		//Early out if shouldn't post
		if(!HasChanged) return;
		
		//Post preferences
		Post((ModelResponse response) =>
		{ 
			// HasChanged stays true on failure, so a later Synchronize posts again.
			if(response.IsSuccess)
			{
				HasChanged = false;
			}
		});
		
		//Check if should Register or Unregister with PN
		if(AreEnabled)
		{
			Register();
		}
		else
		{
			Unregister();
		}
	}
	
	public void Post(System.Action<ModelResponse> completion)
	{
		if(string.IsNullOrEmpty(Device.Instance.UDID))
		{
			completion(ModelResponse.Fail);
			return;
		}
		
		Dictionary<string, object> postData = new Dictionary<string, object>();
		postData.Add("udid", Device.Instance.UDID);
		
		Dictionary<string, object> preferences = ToDictionary();
		// The settings go nested under "preferences", the same key Fetch reads them back from.
		postData.Add(NotificationAPIKey, preferences);
		
		System.Action<JsonResponse> requestCompletion = 
			(JsonResponse response) => 
			{ 
				completion(new ModelResponse(response));
			};
		
		OAuthRequest request = new OAuthRequest("setDevicePreferences", postData);
		Client.MakeRequest(request, requestCompletion);
	}
	
	private Dictionary<string, object> ToDictionary()
	{
		Dictionary<string, object> dict = new Dictionary<string, object>();
		dict.Add(NotificationEnableKey, AreEnabled);
		
		dict.Add(NotificationSoundKey, IsSoundOnString);
		dict.Add(NotificationVibrateKey, IsVibrateOnString);
		dict.Add(NotificationLightKey, IsLightOnString);
		
		return dict;
	}
	
	private void Register()
	{
		PushNotificationWrapper.Instance.EnableRegisterEvents();
		PushNotificationWrapper.Instance.DidRegisterForPushNotifications += DidRegisterForPushNotifications;
		PushNotificationWrapper.Instance.DidFailToRegisterForPushNotifications += DidFailToRegisterForPushNotifications;
		
		// Asks for alert, badge and sound; the result comes back through one of the two handlers
		// just attached.
		PushNotificationWrapper.Instance.Register(PushNotificationWrapper.IOSRemoteNotificationType.Alert | PushNotificationWrapper.IOSRemoteNotificationType.Badge | PushNotificationWrapper.IOSRemoteNotificationType.Sound);
	}
	
	private void DidRegisterForPushNotifications(string token)
	{
		HandleResultOfPushNotificationRegisteration(token);
	}
	
	private void DidFailToRegisterForPushNotifications()
	{
		HandleResultOfPushNotificationRegisteration(null);
	}
	
	private void HandleResultOfPushNotificationRegisteration(string token)
	{
		// Both handlers are removed after either result, so each Register call handles one result;
		// a failure posts a null token.
		PushNotificationWrapper.Instance.DidRegisterForPushNotifications -= DidRegisterForPushNotifications;
		PushNotificationWrapper.Instance.DidFailToRegisterForPushNotifications -= DidFailToRegisterForPushNotifications;
		PushNotificationWrapper.Instance.DisableRegisterEvents();
		
		PostPushToServer(token);
	}
	
	public void Enable()
	{
		// SetToDefault goes through the setters, so HasChanged turns on if any value was off.
		// Register runs after the post answers, whether or not it succeeded.
		SetToDefault();
		Post((ModelResponse response) =>
		{ 
			if(response.IsSuccess)
			{
				HasChanged = false;
			}
			
			Register();
		});
	}
	
	private void SetToDefault()
	{
		AreEnabled = true;
		IsSoundOn = true;
		IsVibrateOn = true;
		IsLightOn = true;
	}
	
	public void Disable()
	{
		// Clearing the token and posting the disabled setting are separate requests that don't
		// wait for each other.
		Unregister();
		AreEnabled = false;
		
		Post((ModelResponse response) =>
		{ 
			if(response.IsSuccess)
			{
				HasChanged = false;
			}
		});
	}
	
	private void PostPushToServer(string token)
	{
		if(WillPostPushToken != null) WillPostPushToken();
			
		PostPushToken(token, (ModelResponse response) => 
			{ 
				if(response.IsSuccess)
				{
					if (DidPostPushToken != null) DidPostPushToken();
				} else {
					if(DidFailToPostPushToken != null) DidFailToPostPushToken();
				}
			});
	}
	
	private void Unregister()
	{
		if(WillClearPushToken != null) WillClearPushToken();
		
		PostPushToken(null, (ModelResponse response) => 
			{ 
				if(response.IsSuccess) {
					if(DidClearPushToken != null) DidClearPushToken();
				} else {
					if(DidFailToClearPushToken != null) DidFailToClearPushToken();
				}
			});
	}
	
	private void PostPushToken(string pushToken, System.Action<ModelResponse> completion)
	{
		// The udid field here is the OAuth key when present, else Unity's device identifier,
		// unlike Fetch and Post, which send Device.Instance.UDID.
		string hexId = Client.OauthKey;
		if(string.IsNullOrEmpty(hexId)) hexId = SystemInfo.deviceUniqueIdentifier;
		
		Dictionary<string, object> postData = new Dictionary<string, object>();
		postData.Add("push_token", pushToken);
		postData.Add("udid", hexId);
		postData.Add("paid", Global.IsIOSPaidVersion);
		postData.Add("os_version", SystemInfo.operatingSystem);
		postData.Add("app_version", 331);
		postData.Add("hardware", SystemInfo.deviceModel);
		postData.Add("platform", Global.PlatformString);
		
		System.Action<JsonResponse> requestCompletion = 
			(JsonResponse response) => 
			{ 
				completion(new ModelResponse(response));
			};
		
		// A plain PostRequest, not the OAuthRequest that Fetch and Post use.
		PostRequest request = new PostRequest("updateDevicePushToken", postData);
		Client.MakeRequest(request, requestCompletion);
	}
	
	public override string ToString()
	{
		var sb = new StringBuilder();
		sb.AppendFormat("Enabled: {0}\n", AreEnabled);
		sb.AppendFormat("Vibrate: {0}\n", IsVibrateOn);
		sb.AppendFormat("Sound: {0}\n", IsSoundOn);
		sb.AppendFormat("Light: {0}\n", IsLightOn);
		sb.AppendFormat("HasChanged: {0}", HasChanged);
		return sb.ToString();
	}
}
