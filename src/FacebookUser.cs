/*
 * Fills a user record from one parsed user dictionary, including the profile picture URL nested
 * under picture and then data.
 */
using System;
using System.Collections.Generic;

public class FacebookUser {

	public string ID;
	public string Name;
	public string FirstName;
	public string Email;
	public bool IsConnected;
	public string ImageURL;

	public FacebookUser()
	{
	}

	public FacebookUser(Dictionary<string, object> dict)
	{
		SetProperties(dict);
	}

	/// <summary>
	/// Returns false for null input. ImageURL is read only when is_silhouette is absent or false,
	/// so a user with the default silhouette picture keeps whatever ImageURL already held. The
	/// "installed" value feeds IsConnected.
	/// </summary>
	public bool SetProperties(Dictionary<string, object> dict)
	{
		if (dict != null)
		{
			dict.GetValueIfExists("id", ref ID);
			dict.GetValueIfExists("name", ref Name);
			dict.GetValueIfExists("first_name", ref FirstName);
			dict.GetValueIfExists("email", ref Email);
			dict.GetValueIfExists("installed", ref IsConnected);
			Dictionary<string, object> pictureDict = null;
			dict.GetValueIfExists("picture", ref pictureDict);
			if (pictureDict != null)
			{
				Dictionary<string, object> dataDict = null;
				pictureDict.GetValueIfExists("data", ref dataDict);
				if (dataDict != null)
				{
					bool isSilhouette = false;
					dataDict.GetValueIfExists("is_silhouette", ref isSilhouette);
					if (!isSilhouette)
					{
						dataDict.GetValueIfExists("url", ref ImageURL);
					}
				}
			}
			
			return true;
		}
		return false;
	}

	public override string ToString()
	{
		return String.Format("ID:{0} Name: {1} Email: {2} IsConnected: {3} ImageURL:{4}", ID, Name, Email, IsConnected, ImageURL);
	}
}
