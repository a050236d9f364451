using UnityEngine;
using System;

 public static class Global {
 	public const string AppVersion = "2.7.6";
	public const int BuildNumber = 331;
	public const string APIVersion = "2.8";
	
	public const string CompanyName = "melvenex";
	public const string AppName = "domino";
	public const string AppReverseURL = "com.melvenex.domino";
	
	public const string GooglePlayProjectNumber = "YOUR_GOOGLE_PLAY_PROJECT_NUMBER";
	
	public const string SupportEmail = "support@domino.example";
	public const string FacebookImageURL = "http://files.domino.example/facebook-image.png";
	public const string DominoWebsiteURL = "http://domino.example";
	
	public enum ServerType
	{
		Development = 0,
		Staging,
		Production,
		Local
	}

	public enum InternetConnectionType
	{
		None = 0,
		Mobile,
		Wifi
	}
	
	public const float DefaultAnimationTime = 0.4f;
	public const string LikeFacebookURL = "http://www.facebook.com/pages/Domino/YOUR_FACEBOOK_PAGE_ID";

	public static readonly bool IsDevelopmentBuild =
#if DEVELOPMENT_BUILD
		true;
#else
		false;
#endif
	
	public static readonly bool IsIOSPaidVersion = 
#if PRO_PAID
		true;
#else
		false;
#endif
	
	// DOMINO_SERVER, when set, is the base URL of a local game server that every API, config and ad address starts with.
	static readonly string LocalServerURL = Environment.GetEnvironmentVariable("DOMINO_SERVER");
	public static readonly ServerType Server = string.IsNullOrEmpty(LocalServerURL) ? ServerType.Production : ServerType.Local;
	
	public static string AppID {
		get {
			return AppReverseURL + ".android";
		}
	}
	
	public static string RateURL {
		get {
			return Global.AppStoreURL;
		}
	}
	
	public static string AppStoreURL {
		get {
			string url = "market://details?id=com.melvenex.domino.android";
			return url.ToString();
		}
	}
	
	public static Platform Platform {
		get {
			return Platform.Mobile;
		}
	}
	
	public static string PlatformString {
		get {
			if (Application.platform == RuntimePlatform.Android)
				return "Android";
			else if (Application.platform == RuntimePlatform.IPhonePlayer)
				return "iOS";
			else if (Application.platform == RuntimePlatform.WebGLPlayer)
				return "WebGL";
			else if (Application.platform == RuntimePlatform.WindowsWebPlayer ||
				Application.platform == RuntimePlatform.OSXWebPlayer)
				return "WebPlayer";
			
			return "Unknown";
		}
	}
	
	public static InternetConnectionType InternetConnection {
		get {
			InternetConnectionType connectionType = InternetConnectionType.None;
			
			switch (Application.internetReachability) {
			case NetworkReachability.ReachableViaLocalAreaNetwork:
				connectionType = InternetConnectionType.Wifi;
				break;
			case NetworkReachability.ReachableViaCarrierDataNetwork:
				connectionType = InternetConnectionType.Mobile;
				break;
			}
			
			return connectionType;
		}
	}

	public static string UserAgentString {
		get {
			return string.Format("Domino! {0} rv:{1} (Unity {2}; {3}; {4}; {5}; {6})",
				AppVersion, BuildNumber, Application.unityVersion, PlatformString,
				SystemInfo.deviceModel, SystemInfo.operatingSystem, Application.systemLanguage);
		}
	}
	
	public static string LanroRiaURL {
		get {
			switch (Server) {
			case ServerType.Development:
				return "https://api-dev.example";
			case ServerType.Staging:
				return "https://stage-api.example";
			case ServerType.Production:
				return "https://api.example";
			case ServerType.Local:
				return LocalServerURL.TrimEnd('/');
			}
			
			return string.Empty;
		}
	}
	
	public static string ChatURL {
		get {
			switch (Server) {
			case ServerType.Local:
			case ServerType.Development:
				return "https://static.example/domino/webchat/dev/index.htm";
			case ServerType.Staging:
				return "https://static.example/domino/webchat/staging/index.htm";
			case ServerType.Production:
				return "https://static.example/domino/webchat/production/index.htm";
			}
			
			return string.Empty;
		}
	}

	public static string BlitzChatURL {
		get {
			switch (Server) {
			case ServerType.Local:
			case ServerType.Development:
				return "https://static.example/domino/webchat/dev/blitz.htm";
			case ServerType.Staging:
				return "https://static.example/domino/webchat/staging/blitz.htm";
			case ServerType.Production:
				return "https://static.example/domino/webchat/production/blitz.htm";
			}
			
			return string.Empty;
		}
	}
	
	private static double GetMillisecondsSinceEpoch() {
		return (DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds;
	}

	private static string FAQURLBase {
		get {
			switch (Server) {
			case ServerType.Local:
			case ServerType.Development:
			case ServerType.Staging:
				return "https://static.example/domino/faq/faq-stage.html";
			case ServerType.Production:
				return "https://static.example/domino/faq/faq-prod.html";
			}
			return string.Empty;
		}
	}
	
	private static string ContactURLParams {
		get {
			System.Text.StringBuilder paramsString = new System.Text.StringBuilder();
			paramsString.AppendFormat ("?platform={0}", PlatformString);
			if (!string.IsNullOrEmpty (LanroRia.Client.OauthKey)) {
				paramsString.AppendFormat ("&deviceUDID={0}", LanroRia.Client.OauthKey);
			}
			if (!string.IsNullOrEmpty (LocalUser.Instance.uuid)) {
				paramsString.AppendFormat ("&playerUUID={0}", LocalUser.Instance.uuid);
			}
			return paramsString.ToString ();
		}
	}

	private static string ContactFormURLBase {
		get {
			switch (Server) {
			case ServerType.Local:
			case ServerType.Development:
				return "https://contact-dev.example/domino";
			case ServerType.Staging:
				return "https://contact-stage.example/domino";
			case ServerType.Production:
				return "https://contact.example/domino";
			}
			return string.Empty;
		}
	}
	
	public static string FAQURL {
		get {
			return string.Format ("{0}{1}", FAQURLBase, ContactURLParams);
		}
	}
	
	public static string ContactFormURL {
		get {
			return string.Format ("{0}{1}", ContactFormURLBase, ContactURLParams);
		}
	}
	
	public static string RemoteConfigURL {
		get {
			string host = GetServerBaseUrl();
			string platformShortName = PlatformString.ToLower();
			string userId = LocalUser.Instance.uuid;
			string deviceId = Device.Instance.GetDeviceId();

			System.Text.StringBuilder urlBuilder = new System.Text.StringBuilder();
			urlBuilder.Append(host);
			urlBuilder.AppendFormat("config/v1.0/domino/config?platform={0}&idfa={1}",
			                        platformShortName, deviceId);
			if (!string.IsNullOrEmpty(userId))
				urlBuilder.AppendFormat("&uid={0}", userId);
			return string.Format("{0}&tick={1}", urlBuilder, GetMillisecondsSinceEpoch());
		}
	}

	public static string GetAdConfigURL(AdType adType)
	{
		string host = GetServerBaseUrl();
		string type = adType.ToString().ToLower();
		string userId = LocalUser.Instance.uuid;
		string deviceId = Device.Instance.GetDeviceId();
		string platformShortName = PlatformString;
		string urlPath = string.Format(
			"abner/v1.0/domino/wf?type={0}&platform={1}&idfa={2}",
			type, platformShortName, deviceId);
		if (!string.IsNullOrEmpty(userId))
			urlPath += string.Format("&uid={0}", userId);
		string urlString = string.Format("{0}{1}", host, urlPath);
		return string.Format("{0}&tick={1}", urlString, GetMillisecondsSinceEpoch());
	}

	public static string GetAdTrackingURL(string wfid, string wfeid)
	{
		string host = GetServerBaseUrl();
		string urlPath = string.Format(
			"abner/v1.0/domino/wf/imp?wfid={0}&wfeid={1}", wfid, wfeid);
		string urlString = string.Format("{0}{1}", host, urlPath);
		return string.Format("{0}&tick={1}", urlString, GetMillisecondsSinceEpoch());
	}

	private static string GetServerBaseUrl()
	{
		switch (Server) {
		case ServerType.Development:
			return "https://api-dev.example/";
		case ServerType.Staging:
			return "https://api-stage.example/";
		case ServerType.Production:
			return "https://api.example/";
		case ServerType.Local:
			return LocalServerURL.TrimEnd('/') + "/";
		}
		return string.Empty;
	}

	public static string EmailDiagnosticInfo() {
		string platformString;
		if (Application.platform == RuntimePlatform.IPhonePlayer) {
			platformString = "iOS (Unity)";
			if (IsIOSPaidVersion) {
				platformString = "iOS Paid (Unity)";
			}
		}
		else if (Application.platform == RuntimePlatform.Android) {
			platformString = "Android (Unity)";
		}
		else if (Application.platform == RuntimePlatform.WebGLPlayer) {
			platformString = "WebGL (Unity)";
		}
		else {
			platformString = "WebPlayer (Unity)";
		}
		string infoString = string.Format(@"


The following info will help us diagnose your problem
******************************
Domino! Version: {0}
OS Version: {1}
Device: {2}
User ID: {3}
Device ID: {4}
Version: {5}
Ad-free:{6}",	Global.BuildNumber,
				SystemInfo.operatingSystem,
				SystemInfo.deviceModel,
				string.IsNullOrEmpty(LocalUser.Instance.uuid) ? "<none>" : LocalUser.Instance.uuid,
				string.IsNullOrEmpty(LanroRia.Client.OauthKey) ? "<none>" : LanroRia.Client.OauthKey,
				platformString,
				Session.Instance.IsAdFree);
		return infoString;
	}
 }
