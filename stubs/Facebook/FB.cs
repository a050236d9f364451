// Stand-in for the Facebook Unity SDK (Facebook.Unity): initialises, is never logged in, a login ends cancelled, dialogs are printed.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
	public delegate void InitDelegate();

	public delegate void HideUnityDelegate(bool isUnityShown);

	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	public enum HttpMethod { GET }

	public interface IResult
	{
		string Error { get; }
		IDictionary<string, object> ResultDictionary { get; }
		string RawResult { get; }
		bool Cancelled { get; }
	}

	public interface IAccessTokenRefreshResult : IResult { }

	public class AccessToken
	{
		/// <summary>Null while nobody is logged in.</summary>
		public static AccessToken CurrentAccessToken { get; private set; }

		public string TokenString { get; private set; }
		public string UserId { get; private set; }
		public DateTime ExpirationTime { get; private set; }
	}

	public static class FB
	{
		class Result : IAccessTokenRefreshResult
		{
			public string Error { get; set; }
			public IDictionary<string, object> ResultDictionary { get; set; }
			public string RawResult { get; set; }
			public bool Cancelled { get; set; }
		}

		const string NotLoggedIn = "Not logged in";

		public static bool IsInitialized { get; private set; }

		public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }

		/// <summary>
		/// This stub returns a fixed string, whereas the SDK gives the app id from its settings.
		/// </summary>
		public static string AppId { get { return "FACEBOOK_APP_ID"; } }

		public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
		{
			MainThread.Post(() =>
			{
				IsInitialized = true;
				if (onInitComplete != null) onInitComplete();
			});
		}

		public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<IResult> callback = null)
		{
			UnityEngine.Handset.Show("facebook login asked for " + string.Join(",", permissions ?? new string[0]) + ": cancelled");
			// No dialog opens; every login answers cancelled, so CurrentAccessToken stays null.
			Answer(callback, new Result { Cancelled = true, RawResult = "{\"cancelled\":true}", ResultDictionary = new Dictionary<string, object> { { "cancelled", true } } });
		}

		public static void LogOut() { UnityEngine.Handset.Show("facebook logged out"); }

		public static void API(string query, HttpMethod method, FacebookDelegate<IResult> callback = null, IDictionary<string, string> formData = null)
		{
			// No Graph request is sent; each call answers with the not-logged-in error.
			Answer(callback, new Result { Error = NotLoggedIn, RawResult = string.Empty });
		}

		public static void ShareLink(Uri contentURL = null, string contentTitle = "", string contentDescription = "", Uri photoURL = null, FacebookDelegate<IResult> callback = null)
		{
			// The callback is never called here, unlike the SDK, which answers a share with a
			// result.
			UnityEngine.Handset.Show(string.Format("facebook share {0} | {1} | {2} | {3}", contentURL, contentTitle, contentDescription, photoURL));
		}

		public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null, IEnumerable<string> excludeIds = null, int? maxRecipients = null, string data = "", string title = "", FacebookDelegate<IResult> callback = null)
		{
			UnityEngine.Handset.Show(string.Format("facebook app request {0} | {1}", title, message));
			Answer(callback, new Result { Cancelled = true, RawResult = "{\"cancelled\":true}" });
		}

		public static class Mobile
		{
			public static void RefreshCurrentAccessToken(FacebookDelegate<IAccessTokenRefreshResult> callback = null)
			{
				Answer(callback, new Result { Error = NotLoggedIn, RawResult = string.Empty });
			}
		}

		static void Answer<T>(FacebookDelegate<T> callback, T result) where T : IResult
		{
			if (callback != null) MainThread.Post(() => callback(result));
		}
	}
}
