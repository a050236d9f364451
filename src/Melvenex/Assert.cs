/*
 * Reports failed checks and Unity warnings or errors through switchable channels: a log line, an
 * exception, a call to a remote logging endpoint and an on-screen alert. Each check returns
 * whether it passed and sends failures into Fail. LogCallback forwards log messages other than
 * plain ones the same way. PostError throttles reports with two time windows kept in shared static
 * counters, gathers device and screen context, and sends it as a logWarning post request.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Melvenex
{
	/// <summary>
	/// Most functions return true if the assertion passes and false if it fails. This way you can use them for control flow when necessary.
	/// </summary>
	public static class Assert
	{
		/// <summary>
		/// With these defaults only remote posting is on.
		/// </summary>
		public static bool ShouldLog = false;
		public static bool ShouldThrowException = false;
		public static bool ShouldShowAlert = false;
		public static bool ShouldPostToAPI = true;

		public static bool IsTrue(bool b, string name = "")
		{
			if (b) {
				return true;
			} else {
				Fail(string.Format("{0} is not true", name));
				return false;
			}
		}
		
		public static bool IsNotTrue(bool b, string name = "")
		{
			if (!b) {
				return true;
			} else {
				Fail(string.Format("{0} is true", name));
				return false;				
			}
		}
		
		/// <summary>
		/// Calls Equals on a, so a must not be null.
		/// </summary>
		public static bool Equals(System.Object a, System.Object b)
		{
			if (a.Equals(b)) {
				return true;
			} else {
				Fail(string.Format("{0} does not equal {1}", a, b));
				return false;
			}
		}
		
		public static bool IsType <T>(System.Object a, string name = "")
		{
			if (a is T) {
				return true;
			} else {
				Fail(string.Format("{0} is not correct type", name));	
				return false;	
			}
		}
		
		public static bool IsNotNull(System.Object a, string name = "")
		{
			if (a != null) {
				return true;
			} else {
				Fail(string.Format("{0} is null", name));	
				return false;
			}
		}
		
		public static bool IsNull(System.Object a, string name = "")
		{
			if (a == null) {
				return true;
			} else {
				Fail(string.Format("{0} is not null", name));	
				return false;
			}
		}
		
		public static bool IsNotNullOrEmpty(string a, string name = "")
		{
			if (!string.IsNullOrEmpty(a)) {
				return true;
			} else {
				Fail(string.Format("{0} is null or empty", name));	
				return false;				
			}
		}
		
		public static bool IsNullOrEmpty(string a, string name = "")
		{
			if (string.IsNullOrEmpty(a)) {
				return true;
			} else {
				Fail(string.Format("{0} is not null or empty", name));	
				return false;				
			}
		}
		
		public static void Fail(string message)
		{
			if (ShouldLog) {
				Debug.LogError(string.Format("ASSERTION FAILURE: {0}", message));
			}
			// Throwing ends Fail here, so with exceptions switched on neither the post nor the
			// alert happens.
			if (ShouldThrowException) {
				throw new Exception(message);
			}
			if (ShouldPostToAPI) {
				PostError(message, null);
			}
			if (ShouldShowAlert) {
				ShowAlert(message);
			}
		}
		
		private static void ShowAlert(string message)
		{
			Alert.Instance.Show("Assertion Failure", message, "OK", delegate(int index) {}, false);
		}
		
		/// <summary>
		/// Window start times and counts for the short and long rate limits in PostError, shared by
		/// every caller.
		/// </summary>
		private static float _lastTimeShortCountStarted = 0;
		private static int _currentShortCount = 0;
		private static float _lastTimeLongCountStarted = 0;
		private static int _currentLongCount = 0;
		public static void LogCallback(string logString, string stackTrace, LogType type) 
		{			
			// Plain Debug.Log messages are ignored; warnings, errors, assertions and exceptions
			// are passed on.
			if (type == LogType.Log) {
				return;
			}
			
			if (ShouldPostToAPI) {
				PostError(logString, stackTrace);
			}
			
			if (ShouldShowAlert) {
				ShowAlert(logString);
			}
		} 
		
		private static void PostError(string message, string stackTrace)
		{
			// Only post 10 errors in 1 second
			if (Time.time - _lastTimeShortCountStarted > 1) {
				_lastTimeShortCountStarted = Time.time;
				_currentShortCount = 0;
			}
			
			// Only post 100 errors in 5 minutes
			if (Time.time - _lastTimeLongCountStarted > 60 * 5) {
				_lastTimeLongCountStarted = Time.time;
				_currentLongCount = 0;
			}

			// Counters rise even for dropped reports: with twelve failures inside one second the
			// first ten post, the last two are dropped, and all twelve count toward the 100
			// allowed per five minutes.
			_currentShortCount++;
			_currentLongCount++;

			if (_currentShortCount > 10) {
				return;
			}
			if (_currentLongCount > 100) { 
				return;
			}
			
			string viewControllerName = null;
			// If looking up the screen throws, the name stays null and, when no trace was given,
			// the stack stays null too; the report is still sent.
			try {
				if (RootView.Instance.isInGame) {
					viewControllerName = "GameViewController";
				} else {
					if (RootView.Instance.AppNavController.CurrentViewController == null) {
						viewControllerName = "None";
					} else {
						viewControllerName = RootView.Instance.AppNavController.CurrentViewController.CachedGameObject.name;
					}
					
				}
				if (stackTrace == null) {
					// Fail passes no trace, so the current call stack is captured here.
					stackTrace = Environment.StackTrace;
				}
			} catch (System.Exception e) {
				if (e != null) {
					Debug.LogError(e.ToString());
				}
			}
			
			Dictionary <string, object> data = new Dictionary<string, object>();
			data.Add("udid", LanroRia.Client.OauthKey);
			data.Add("paid", Global.IsIOSPaidVersion);
			data.Add("os_version", SystemInfo.operatingSystem);
			data.Add("app_version", 331);
			data.Add("hardware", SystemInfo.deviceModel);
			data.Add("platform", Global.PlatformString);		
			data.Add("stack", stackTrace);
			data.Add("warning", message);
			data.Add("visibleViewController", viewControllerName);
			
			LanroRia.PostRequest request = new LanroRia.PostRequest("logWarning", data);
			LanroRia.Client.MakeRequest(request, false);	
		} 
	}
}
