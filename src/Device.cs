/*
 * Keeps one lazily created object that stores the device's credentials and ad-free state in
 * ObscuredPrefs, registers the device with a server and links it to the signed-in user. The
 * private constructor subscribes to session and ad-free purchase events, so sign-up, login,
 * session open, logout and purchase changes drive its handlers. Authorize posts device details to
 * "addDevice", saves the returned udid and uuid into UDID and UUID, then, for registered users,
 * refreshes push preferences and calls AssociateWithLocalUser. Logout deletes both credentials,
 * which makes HasToken false.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Melvenex;
using LanroRia;
using CodeStage.AntiCheat.ObscuredTypes;


public class Device
{
	/// <summary>
	/// Created on the first read of Instance; because the constructor subscribes to events, no
	/// handler here runs before something reads Instance.
	/// </summary>
	private static Device instance;	
	private static object syncRoot = new object();
	public static Device Instance 
	{
        get {
            if(instance == null)
            {
				lock(syncRoot) {
            		// The second null check inside the lock stops two threads that both passed the
            		// first check from creating two instances.
            		if(instance == null)
						instance = new Device();
				}
            }
            return instance;
		}
    }
	
	private string UDIDKey = "Session.OauthKeyKey";
	private string UUIDKey = "Session.OauthSecretKey";
	private string AdFreeKey = "Device.AdFree";
	private string GUIDKey = "Device.GUID";
	
	public string UDID
	{
		get { return ObscuredPrefs.GetString(UDIDKey);}
		set { ObscuredPrefs.SetString(UDIDKey, value); }
	}
	
	public string UUID
	{
		get { return ObscuredPrefs.GetString(UUIDKey);}
		set { ObscuredPrefs.SetString(UUIDKey, value); }
	}
	
	public string Model
	{
		get {
			// Model, Brand and OS read Java static fields through AndroidJavaClass on every
			// access; OS gives the API level as text, so SDK_INT 30 becomes "30".
			AndroidJavaClass androidBuild = new  AndroidJavaClass("android.os.Build");
			return androidBuild.GetStatic<string>("MODEL");
		}
	}
	
	public string Brand
	{
		get {
			AndroidJavaClass androidBuild = new  AndroidJavaClass("android.os.Build");
			return androidBuild.GetStatic<string>("BRAND");
		}
	}
	
	public string OS
	{
		get {
			AndroidJavaClass androidBuild = new  AndroidJavaClass("android.os.Build$VERSION");	
			return androidBuild.GetStatic<int>("SDK_INT").ToString();
		}
	}
	
	public string GetDeviceId()
	{
		// A stored id is returned first, so the id is chosen once and reused by later calls.
		string deviceId = ObscuredPrefs.GetString(GUIDKey);
		
		if(!string.IsNullOrEmpty(deviceId))
			return deviceId;
		
		deviceId = SystemInfo.deviceUniqueIdentifier;
		
		// An empty system identifier or one starting with eight zeros is replaced by a random GUID
		// before being stored.
		if(string.IsNullOrEmpty(deviceId) || deviceId.StartsWith("00000000"))
			deviceId = System.Guid.NewGuid().ToString();
		
		ObscuredPrefs.SetString(GUIDKey, deviceId);
		
		return deviceId;
	}
	
	
	/// <summary>
	/// Private so only Instance can build it; all three purchase events share one handler that
	/// recomputes AdFree.
	/// </summary>
	private Device()
	{
		Session.Instance.DidLogin += DidLogin;
		Session.Instance.DidSignUp += DidSignUp;
		Session.Instance.SessionDidOpen += SessionDidOpen;
		Session.Instance.DidLogOut += DidLogOut;
		
		AdFreeIAPManager.Instance.DidPurchase += DidPurchaseResetOrRestoreIAP;
		AdFreeIAPManager.Instance.DidRestorePurchase += DidPurchaseResetOrRestoreIAP;
		AdFreeIAPManager.Instance.DidResetPurchase += DidPurchaseResetOrRestoreIAP;
		
	}
	
	public bool HasToken
	{
		// Needs both stored values to be non-empty; Clear deletes both keys.
		get { return !string.IsNullOrEmpty(UDID) && 
						!string.IsNullOrEmpty(UUID);}
	}
	
	public AdFreeStatus AdFree
	{
		// With no stored value the default 0 is cast to AdFreeStatus.
		get { return (AdFreeStatus)(ObscuredPrefs.GetInt(AdFreeKey, 0)); }
		private set { 
            // Returning early means repeated purchase events with an unchanged state neither write
            // prefs nor post DeviceAdFreeChanged.
            if (AdFree == value)
            {
                return;
            }
			ObscuredPrefs.SetInt(AdFreeKey, (int)value); 
			
			NotificationCenter.Instance.PostNotification(NotificationType.DeviceAdFreeChanged);
		}
	}
	
	private PushNotificationPreferences _pushNotificationPreferences = new PushNotificationPreferences();
	public PushNotificationPreferences PushNotificationPreferences{
		get {return _pushNotificationPreferences;}
	}
	
	public void DidSignUp()
	{
		// Guests get push disabled; other sign-ups enable push and associate, with the result
		// ignored.
		if (Session.Instance.IsGuest) {
			PushNotificationPreferences.Disable();
		} else {
			PushNotificationPreferences.Enable();
			AssociateWithLocalUser(delegate(ModelResponse response) {
				
			});
		}
	}
	
	public void DidLogin()
	{
		// Unlike DidSignUp, a login that is not a registered user changes nothing.
		if (Session.Instance.IsRegisteredUser) {
			PushNotificationPreferences.Enable();
			AssociateWithLocalUser(delegate(ModelResponse response) {
				
			});
		}
	}
	
	public void SessionDidOpen()
	{
		if(Session.Instance.IsRegisteredUser)
		{
			PushNotificationPreferences.FetchAndRegisterIfNeeded();
			AssociateWithLocalUser(delegate(ModelResponse response) {
				
			});
		}		
		
	}
	
	public void DidLogOut()
	{
		Clear();
	}

	public void DidPurchaseResetOrRestoreIAP()
	{
		if(AdFreeIAPManager.Instance.IsAdFreePurchased) {
			AdFree = AdFreeStatus.NoAds;
		} else {
			AdFree = AdFreeStatus.Ads;
		}
	}
	
	public void Clear()
	{
		this.PushNotificationPreferences.Disable();
		ObscuredPrefs.DeleteKey(UDIDKey);
		ObscuredPrefs.DeleteKey(UUIDKey);
	}
	
	public void Authorize(Action<ModelResponse> completion)
	{
		Dictionary<string,object> parameters = new Dictionary<string, object>{
				{"udid", GetDeviceId()},
				{"paid", Global.IsIOSPaidVersion},
				{"app_version", 331},
				{"hardware", SystemInfo.deviceModel},
				{"platform", Global.PlatformString},
				{"os_version", SystemInfo.operatingSystem}
		};
		
		Action<JsonResponse> downloadCompletionHandler = delegate(JsonResponse response) {
			
			ModelResponse modelResponse = new ModelResponse(response);
			
			// A failed response is passed on as is; a success without "device" data becomes Fail.
			if (modelResponse.IsSuccess) {
				
				if ((response.Data != null) && (response.Data.ContainsKey("device"))) {
					
					Dictionary<string,object> responseData = (Dictionary<string,object>)response.Data["device"];


					string udid = null;
					
					// Each value is written only when its key is present, so a missing key keeps
					// the earlier value.
					if(responseData.GetValueIfExists("device_udid", ref udid))
						UDID = udid;

					
					string uuid = null;
					
					if(responseData.GetValueIfExists("device_uuid", ref uuid))
						UUID = uuid;
					
					if(Session.Instance.IsRegisteredUser)
					{
						PushNotificationPreferences.FetchAndRegisterIfNeeded();
						AssociateWithLocalUser(delegate(ModelResponse associateWithLocalUserModelResponse) {
							
						});
					}
					
					
					// Success is reported without waiting for the association request to finish.
					completion(ModelResponse.Success);
				} else {
					completion(ModelResponse.Fail);
				}
			} else {
				completion(modelResponse);
			}
		};
		
		PostRequest request = new PostRequest("addDevice", parameters);
        Client.MakeRequest(request, downloadCompletionHandler, false);
	}
	
	public void AssociateWithLocalUser(Action<ModelResponse> completion)
	{
		// Without a local user uuid and a Client.OauthKey the call fails at once and sends no
		// request.
		if (!Assert.IsNotNullOrEmpty(LocalUser.Instance.uuid, string.Empty) || !Assert.IsNotNullOrEmpty(Client.OauthKey, String.Empty)) {
			completion(ModelResponse.Fail);
			return;
		}
		
		Dictionary<string,object> parameters = new Dictionary<string, object>{
			{"udid", Client.OauthKey},
			{"paid", Global.IsIOSPaidVersion},
			{"os_version", SystemInfo.operatingSystem},
			{"app_version", 331},
			{"hardware", SystemInfo.deviceModel},
			{"platform", Global.PlatformString}
		};
		
		Action<JsonResponse> downloadCompletionHandler = delegate(JsonResponse response) {
			completion(new ModelResponse(response));
		};
		
		// Sent as an OAuthRequest, unlike the PostRequest used by Authorize.
		OAuthRequest request = new OAuthRequest("associateUserWithDevice", parameters);
        Client.MakeRequest(request, downloadCompletionHandler, false);
	}
}
