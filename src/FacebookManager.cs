/*
 * Wraps the Facebook Unity SDK behind static calls that each go through Init first. Init queues
 * callers while FB.Init is running and releases them on staggered delays once it finishes. Login,
 * logout, graph requests and the two dialogs proceed only when Init reports success. Graph
 * requests are kept in a static list until their SDK callback fires. Login state lives in one
 * static completion handler and a persisted "logging in" flag, which is set before the SDK login
 * and cleared in LoginCallback.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;
using Facebook.Unity;
using CodeStage.AntiCheat.ObscuredTypes;
using MiniJSON;
using Melvenex;

public static class FacebookManager
{
	/// <summary>
	/// Key in ObscuredPrefs whose presence alone marks a login in progress; see IsLoggingIn.
	/// </summary>
	const string IsFacebookLoggingInKey = "IsFacebookLoggingIn";

	/// <summary>
	/// When true, SDK calls and callbacks are written with a state snapshot to both the Unity log
	/// and the JavaScript console.
	/// </summary>
	public static bool ShouldLog = false;

	/// <summary>
	/// Wraps one FB.API call. The request is sent in the constructor, and the static Requests list
	/// keeps each pending instance referenced until RequestCompleted removes it.
	/// </summary>
	class GraphRequest
	{
		private static List<GraphRequest> _requests;
		private Action<ModelResponse, Dictionary<string, object>> _graphRequestCompletionHandler;

		public event Action<GraphRequest> RequestCompleted;

		/// <summary>
		/// Created lazily on first access, so it is never null.
		/// </summary>
		private static List<GraphRequest> Requests
		{
			get
			{
				if (_requests == null)
				{
					_requests = new List<GraphRequest>();
				}
				return _requests; 
			}
		}

		/// <summary>
		/// Private so that requests are made only through Request, which subscribes and stores
		/// them.
		/// </summary>
		private GraphRequest (string endpoint, HttpMethod method, Dictionary<string, string> parameters, Action<ModelResponse, Dictionary<string, object>> completion)
		{
			_graphRequestCompletionHandler = completion;

			FB.API(endpoint, method, RequestCallback, parameters);
			if (FacebookManager.ShouldLog)
			{
				FacebookManager.LogFacebookState("FB.API: " + endpoint + " \n Parameters: " + (parameters == null ? "NULL!" : parameters.ToFriendlyString()));	
			}
		}

		/// <summary>
		/// The SDK call is issued inside the constructor; the completion subscription and the list
		/// entry are added after it.
		/// </summary>
		public static void Request(string endpoint, HttpMethod method, Dictionary<string, string> parameters, Action<ModelResponse, Dictionary<string, object>> completion)
		{
			GraphRequest request = new GraphRequest(endpoint, method, parameters, completion);
			request.RequestCompleted += RequestCompletedEventHandler;
			Requests.Add(request);
		}

		private static void RequestCompletedEventHandler(GraphRequest request)
		{
			Requests.Remove(request);
		}

		/// <summary>
		/// Success is decided by an empty Error string. On success the result dictionary is copied
		/// into a new Dictionary for the handler; on failure the handler gets Fail with null.
		/// RequestCompleted fires either way, even when no handler was given.
		/// </summary>
		private void RequestCallback(IResult result)
		{
			if (_graphRequestCompletionHandler!=null)
			{
				if (string.IsNullOrEmpty(result.Error))
				{
					if (FacebookManager.ShouldLog)
					{
						FacebookManager.LogFacebookState("FB.API Callback: " + result.RawResult);
					}
					
					var dict = new Dictionary<string, object>(result.ResultDictionary);
					_graphRequestCompletionHandler(ModelResponse.Success, dict);
				}
				else
				{
					Debug.LogWarning(result.Error);		
					if (FacebookManager.ShouldLog)
					{
						FacebookManager.LogFacebookState("FB.API Callback Error: " + result.Error);
					}					
					_graphRequestCompletionHandler(ModelResponse.Fail, null);
				}
			}
			
			if (RequestCompleted != null)
			{
				RequestCompleted(this);
			}
		}
	}

	/// <summary>
	/// Shared helpers for the dialog wrappers: a callback that only logs the raw response, and a
	/// lookup that returns an empty string for a missing key.
	/// </summary>
	class Dialog
	{
		protected static void DialogCallback(IResult response)
		{
			UnityEngine.Debug.LogWarning(response.RawResult);
		}

		protected static string GetKey(Dictionary<string, string> dict, string key)
		{
			string value;
			if (dict.TryGetValue(key, out value))
			{
				return value;
			}
			return string.Empty;
		}
	}

	class FeedDialog : Dialog
	{
		public static void Show(string title, string description, string contentURL, string photoURL)
		{
			// Both strings go through the Uri constructor, so a null or malformed contentURL or
			// photoURL throws here.
			FB.ShareLink (new Uri(contentURL), title, description, new Uri(photoURL));
		}
	}

	class AppRequestDialog : Dialog
	{
		public static void Show(Dictionary<string, string> parameters)
		{
			// Only "message" and "title" are read, and missing keys become empty strings; every
			// other request argument is null or empty.
			FB.AppRequest(GetKey(parameters, "message"), null, null, null, null, string.Empty, GetKey(parameters, "title"), DialogCallback);
		}
	}

	/// <summary>
	/// Stored in PlayerPrefs as each member's integer position, so reordering or inserting members
	/// changes what saved settings mean.
	/// </summary>
	public enum LoginBehaviorType
	{
		WithFallbackToWebView,
		WithNoFallbackToWebView,
		ForcingWebView,
		UseSystemAccountIfPresent,
		ForcingSafari
	}

	/// <summary>
	/// True only after an FB.Init whose completion left the SDK initialised.
	/// </summary>
	private static bool _hasInited = false;
	/// <summary>
	/// True from the moment FB.Init is called until OnInit runs.
	/// </summary>
	private static bool _isIniting = false;
	/// <summary>
	/// Callers waiting for OnInit. The list is created when FB.Init starts and set to null once its
	/// entries are scheduled.
	/// </summary>
	private static List<Action<bool>> _initCompletionHandlers;
	/// <summary>
	/// Holds a single pending login caller; a second Login call before LoginCallback replaces the
	/// first.
	/// </summary>
	private static Action<ModelResponse, bool> _loginCompletionHandler;
	private static Action _refeshTokenCompletionHandler;
	/// <summary>
	/// Comma-separated read permissions, split in Login.
	/// </summary>
	private static string _permissions = "email,user_friends";
	private static string LoginBehaviorKey = "FacebookLoginBehavior";

	/// <summary>
	/// Checks run in this order. With no network the answer is false, even if already initialised.
	/// If _hasInited is set the answer is true. If the SDK was initialised elsewhere the answer is
	/// true, but _hasInited stays unset. Otherwise the first caller starts FB.Init, and every
	/// caller is queued until OnInit. For example, three calls before OnInit give one FB.Init and
	/// three queued handlers.
	/// </summary>
	public static void Init(Action<bool> completion)
	{
		if (!NetworkUtility.IsNetworkReachable())
		{
			if (completion != null)
			{
				completion(false);
			}
			return;
		}

		if (_hasInited)
		{
			if (completion != null)
			{
				completion(true);
			}
			return;
		}

		if (FB.IsInitialized)
		{
			if (completion != null)
			{
				completion(true);
			}
		}
		else
		{	
			if (!_isIniting)
			{
				_isIniting = true;

				_initCompletionHandlers = new List<Action<bool>>();

				FB.Init(OnInit, OnHideUnity);
				if (ShouldLog)
				{
					LogFacebookState("FB.Init()");
				}
			}
			// Outside the _isIniting check so that callers arriving mid-initialisation join the
			// same wait.
			_initCompletionHandlers.Add(completion);
		}
	}

	static private void OnInit()
	{
		if (ShouldLog)
		{
			LogFacebookState("FB.Init() Completion (OnInit)");
		}

		// If initialisation fails, the queued handlers are answered with false and _isIniting is
		// cleared, so a later Init call can try again.
		if (_isIniting)
		{
			_hasInited = FB.IsInitialized;
			_isIniting = false;
			if (_initCompletionHandlers != null)
			{
				// Handlers run through CoroutineProxy 0.1 s apart: the first after 0.1 s, the
				// second after 0.2 s, the third after 0.3 s.
				float delay = 0.1f;
				foreach(Action<bool> val in _initCompletionHandlers)
				{
					// Copied into a local so that each delayed lambda captures its own handler.
					var handler = val;
					AutoInstantiatingSingleton<CoroutineProxy>.Instance.DelayedLambda(
						delay, 
						()=>{ handler(_hasInited); });
					delay += 0.1f;
				}
				_initCompletionHandlers = null;
			}
		}
	}
	
	/// <summary>
	/// Freezes game time while the SDK hides the game and sets it back to 1 when the game is shown,
	/// whatever it was before.
	/// </summary>
	static private void OnHideUnity(bool isGameShown)
	{
		if (!isGameShown)
		{
			Time.timeScale = 0;
		}
		else
		{
			Time.timeScale = 1;
		}
	}

	public static bool IsLoggedIn()
	{
		return FB.IsLoggedIn;
	}

	/// <summary>
	/// Only one completion is held. The callback runs whatever the refresh result was, because
	/// RefreshCallback ignores the result.
	/// </summary>
	public static void RefreshToken(Action completion)
	{
		_refeshTokenCompletionHandler = completion;
		FB.Mobile.RefreshCurrentAccessToken(RefreshCallback);
	}
	
	static private void RefreshCallback(IAccessTokenRefreshResult result)
	{
		if (_refeshTokenCompletionHandler != null)
		{
			_refeshTokenCompletionHandler();
		}
		_refeshTokenCompletionHandler = null;
	}
	
	/// <summary>
	/// Defaults to WithFallbackToWebView when nothing is saved.
	/// </summary>
	public static LoginBehaviorType LoginBehavior
	{
		get
		{
			return (LoginBehaviorType)PlayerPrefs.GetInt(LoginBehaviorKey, (int)LoginBehaviorType.WithFallbackToWebView);
		}
		set
		{
			PlayerPrefs.SetInt(LoginBehaviorKey, (int)value);
		}
	}

	/// <summary>
	/// Inside Init: an Init failure gives Fail. Already being logged in without updatePermissions
	/// gives Success with no SDK call. Being offline shows an alert and gives Fail. Otherwise the
	/// SDK login starts and LoginCallback answers. The bool reports whether the user cancelled.
	/// </summary>
	public static void Login(Action<ModelResponse, bool> completion, bool updatePermissions = false)
	{
		_loginCompletionHandler = completion;

		if (ShouldLog)
		{
			LogFacebookState("FacebookManager.Login()");
		}

		Init((success)=>{
			if (!success)
			{
				_loginCompletionHandler(ModelResponse.Fail, false);
				_loginCompletionHandler = null;
				return;
			}
			
			if (FB.IsLoggedIn && !updatePermissions)
			{
				_loginCompletionHandler(ModelResponse.Success, false);
				_loginCompletionHandler = null;
				return;
			}
	
			if (!NetworkUtility.IsNetworkReachable())
			{
				Alert.Instance.Show("Network Unavailable", "You are not currently able to connect to the internet", "OK", null);
				_loginCompletionHandler(ModelResponse.Fail, false);
				_loginCompletionHandler = null;
				return;
			}

			// Set before the SDK call and cleared in LoginCallback; because it lives in prefs, it
			// outlasts the current process.
			IsLoggingIn = true;
			IEnumerable<string> permissions = _permissions.Split(',');
			FB.LogInWithReadPermissions(permissions, LoginCallback);
			if (ShouldLog)
			{
				LogFacebookState("FB.LogInWithReadPermissions()");
			}
		});
	}

	/// <summary>
	/// Success is judged by FB.IsLoggedIn after the SDK returns, not by the result object. The flag
	/// is cleared even when no handler is waiting.
	/// </summary>
	static public void LoginCallback(IResult result)
	{
		IsLoggingIn = false;
		if (ShouldLog)
		{
			LogFacebookState("FB.Login() Complete");
		}

		if (_loginCompletionHandler != null)
		{
			if (FB.IsLoggedIn)
			{
				_loginCompletionHandler(ModelResponse.Success, result.Cancelled);
			}
			else
			{
				Melvenex.Assert.IsNotNullOrEmpty(result.Error);
				_loginCompletionHandler(ModelResponse.Fail, result.Cancelled);
			}
			
			_loginCompletionHandler = null;
		}
	}

	/// <summary>
	/// Reads key presence, not the stored bool: true writes the key and false deletes it.
	/// </summary>
	public static bool IsLoggingIn
	{
		get
		{
			return ObscuredPrefs.HasKey(IsFacebookLoggingInKey);
		}
		set 
		{
			if (value)
			{
				ObscuredPrefs.SetBool(IsFacebookLoggingInKey, true);
			}
			else
			{
				ObscuredPrefs.DeleteKey(IsFacebookLoggingInKey);
			}
		}
	}

	/// <summary>
	/// Returns at once when not logged in. Otherwise it logs out only if Init succeeds, and no
	/// callback reports the outcome.
	/// </summary>
	public static void Logout()
	{
		if (!IsLoggedIn())
		{
			return;
		}

		Init((success)=>{
			if (success)
			{
				FB.LogOut();
				if (ShouldLog)
				{
					LogFacebookState("FB.Logout()");
				}
			}
		});
	}

	/// <summary>
	/// Same signature as FakeFacebookManager.MakeGraphRequest. When Init fails, completion gets
	/// Fail with null and no request is made.
	/// </summary>
	public static void MakeGraphRequest(string endpoint, HttpMethod method, Dictionary<string, string> parameters, Action<ModelResponse, Dictionary<string, object>> completion)
	{
		Init((success)=>{
			if (success)
			{
				GraphRequest.Request(endpoint, method, parameters, completion);
			}
			else
			{
				completion(ModelResponse.Fail, null);
			}
		});
	}

	/// <summary>
	/// When Init fails, the dialog is dropped without notice; the same holds for
	/// ShowAppRequestDialog.
	/// </summary>
	public static void ShowFeedDialog(string title, string description, string contentURL, string photoURL)
	{
		Init((success)=>{
			if (success)
			{
				FeedDialog.Show (title, description, contentURL, photoURL);
			}
		});
	}
	
	public static void ShowAppRequestDialog(Dictionary<string, string> parameters)
	{
		Init((success)=>{
			if (success)
			{
				AppRequestDialog.Show(parameters);
			}
		});
	}
	
	public static void LogFacebookState(string state)
	{
		Debug.Log(string.Format("**** {0}\n{1}", state, ToString()));
		JavascriptConsole.Log(string.Format("**** {0}\n{1}", state, ToString()));
	}

	public static new string ToString()
	{
		StringBuilder returnString = new StringBuilder();

		returnString.AppendFormat("FB.AppId: {0}\n", FB.AppId);
		returnString.AppendFormat("FB.IsInitialized: {0}\n", FB.IsInitialized);
		returnString.AppendFormat("FB.IsLoggedIn: {0}\n", FB.IsLoggedIn);
		
		if (AccessToken.CurrentAccessToken != null)
		{
			returnString.AppendFormat("FB.UserId: {0}\n", AccessToken.CurrentAccessToken.UserId);
			returnString.AppendFormat("FB.AccessToken: {0}\n", string.IsNullOrEmpty(AccessToken.CurrentAccessToken.TokenString) ? "<none>" : "<redacted>");
			returnString.AppendFormat("FB.AccessTokenExpiresAt: {0}\n", AccessToken.CurrentAccessToken.ExpirationTime);
		}
		
		return returnString.ToString();
	}
}
