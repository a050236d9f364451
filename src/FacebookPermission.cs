/*
 * Builds a permission record from one entry of a parsed permissions response, mapping its "status"
 * text onto a three-value state.
 */
using System;
using System.Collections.Generic;

public class FacebookPermission
{
	public enum PermissionState
	{
		None,
		Denied,
		Granted
	}

	public string name;
	public FacebookPermission.PermissionState state;

	public FacebookPermission()
	{
	}

	public FacebookPermission(Dictionary<string, object> dict)
	{
		SetProperties(dict);
	}

	/// <summary>
	/// Returns false for null input and leaves the fields as they were. Matching is exact and
	/// case-sensitive: "granted" gives Granted, "denied" or "declined" gives Denied, and any other,
	/// empty or missing status gives None.
	/// </summary>
	public bool SetProperties(Dictionary<string, object> dict)
	{
		if (dict != null)
		{
			string stateString = string.Empty;
			dict.GetValueIfExists("permission", ref name);
			dict.GetValueIfExists("status", ref stateString);
			if (!string.IsNullOrEmpty(stateString))
			{
				if (string.Equals(stateString, "granted"))
				{
					state = PermissionState.Granted;
				}
				else if (string.Equals(stateString, "denied") || string.Equals(stateString, "declined"))
				{
					state = PermissionState.Denied;
				}
				else
				{
					state = PermissionState.None;
				}
			}
			else
			{
				state = PermissionState.None;
			}

			return true;
		}
		return false;
	}

	public override string ToString()
	{
		return String.Format("Name:{0} Permission State:{1}", name, state);
	}

}
