// Stand-in for the Branch deep-linking SDK (com.branchmetrics): a typed `link KEY=VALUE…` line opens a link whose parameters reach the session callback.
using System;
using System.Collections.Generic;

namespace com.branchmetrics
{
	public class BranchUniversalObject
	{
		public Dictionary<string, string> metadata = new Dictionary<string, string>();
	}

	public class BranchLinkProperties { }

	public class Branch
	{
		public delegate void BranchCallbackWithBranchUniversalObject(BranchUniversalObject universalObject, BranchLinkProperties linkProperties, string error);

		static BranchCallbackWithBranchUniversalObject _callback;
		static Dictionary<string, object> _waitingLink;

		public static void initSession(BranchCallbackWithBranchUniversalObject callback)
		{
			UnityEngine.Handset.Show("branch session started");
			_callback = callback;
			if (_waitingLink != null)
			{
				var link = _waitingLink;
				_waitingLink = null;
				OpenLink(link);
			}
		}

		/// <summary>
		/// The device opens a deep link (the typed `link` line); call on the main thread. A link opened
		/// before initSession is handed to it when the session starts, as one that launched the app.
		/// </summary>
		public static void OpenLink(Dictionary<string, object> parameters)
		{
			if (_callback == null)
			{
				_waitingLink = parameters;
				return;
			}
			var universalObject = new BranchUniversalObject();
			foreach (var parameter in parameters)
			{
				universalObject.metadata[parameter.Key] = Convert.ToString(parameter.Value);
			}
			_callback(universalObject, new BranchLinkProperties(), null);
		}
	}
}
