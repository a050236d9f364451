/*
 * Keeps the local user's pip style and ad-free status in ObscuredPrefs and syncs them with the
 * server. Save and Load store usesColorPips as a 0/1 int, while AdFree is read straight from prefs
 * and written only through SetAdFree, which also posts LocalUserAdFreeChanged. Fetch calls
 * "getPlayerPreferences" and routes each entry of the returned "preferences" dictionary to the
 * ad-free or pip-type handler. Post sends the pip choice back through "setPlayerPreferences". A
 * fetched pip type changes only the in-memory flag until Save is called.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using System;
using System.Collections.Generic;

public class LocalUserPreferences
{
	/// <summary>
	/// In-memory flag; Load overwrites it from prefs and a fetched "pip_pack" value may change it,
	/// but only Save persists it.
	/// </summary>
	public bool usesColorPips;

	public const string UsesColorPipsPrefsKey = "LocalUser.UsesColorPipsPrefsKey";

	public const string AdFreeKey = "LocalUser.IsAdFreeKey";

	private const string PreferencesKey = "preferences";

	private const string PipPackKey = "pip_pack";

	private const string PipTypeBlackKey = "4b617b1f-535d-4d98-90c4-789cf1631846";

	private const string PipTypeColorKey = "091e0757-75c4-4ff1-9ecd-b2d6498e7a04";

	private const string RemoteAdFreeKey = "ad_free";

	public AdFreeStatus AdFree
	{
		get
		{
			// If the key has never been written, the default 0 is cast to AdFreeStatus.
			return (AdFreeStatus)ObscuredPrefs.GetInt("LocalUser.IsAdFreeKey", 0);
		}
	}

	public LocalUserPreferences()
	{
	}

	/// <summary>
	/// Persists at once and notifies listeners on every call, even when the status is unchanged.
	/// </summary>
	private void SetAdFree(AdFreeStatus adFree)
	{
		ObscuredPrefs.SetInt("LocalUser.IsAdFreeKey", (int)adFree);
		ObscuredPrefs.Save();

		NotificationCenter.Instance.PostNotification(NotificationType.LocalUserAdFreeChanged);
	}

	public void Save()
	{
		// true is stored as 1 and false as 0.
		int num = (!this.usesColorPips ? 0 : 1);
		ObscuredPrefs.SetInt("LocalUser.UsesColorPipsPrefsKey", num);
		ObscuredPrefs.Save();
	}

	public void Load()
	{
		int @int = ObscuredPrefs.GetInt("LocalUser.UsesColorPipsPrefsKey");
		// Any nonzero stored value reads back as true.
		this.usesColorPips = @int != 0;
	}

	public void Reset()
	{
		// Listeners are notified with Undetermined before the key is deleted; afterwards AdFree
		// falls back to the stored default. The in-memory usesColorPips field is left as it is.
		this.SetAdFree(AdFreeStatus.Undetermined);
		ObscuredPrefs.DeleteKey("LocalUser.IsAdFreeKey");
		ObscuredPrefs.DeleteKey("LocalUser.UsesColorPipsPrefsKey");
	}

	/// <summary>
	/// Reports Fail at once when there is no user uuid. Otherwise it reports Success only when the
	/// server succeeds and sends a "preferences" dictionary, and passes any other mapped status,
	/// such as Timeout, through unchanged.
	/// </summary>
	public void Fetch(Action<ModelResponse> completion)
	{
		if (!Melvenex.Assert.IsNotNullOrEmpty(LocalUser.Instance.uuid, string.Empty))
		{
			completion(ModelResponse.Fail);
			return;
		}
		LanroRia.OAuthRequest oAuthRequest = new LanroRia.OAuthRequest("getPlayerPreferences", null);
		LanroRia.Client.MakeRequest(oAuthRequest, (LanroRia.JsonResponse response) => {
			ModelResponse modelResponse = new ModelResponse(response);
			if (modelResponse.IsSuccess)
			{
				// A successful status without a "preferences" dictionary is still reported as
				// Fail.
				if (response.Data != null && response.Data.ContainsKey<Dictionary<string, object>>("preferences"))
				{
					this.GetAndSetPreferences(response.Data);
					completion(ModelResponse.Success);
				}
				else
				{
					completion(ModelResponse.Fail);
				}
			}
			else
			{
				completion(modelResponse);
			}
		}, false);
	}

	/// <summary>
	/// Keys other than "ad_free" and "pip_pack" are ignored; the known ones are applied in the
	/// dictionary's enumeration order.
	/// </summary>
	private void GetAndSetPreferences(Dictionary<string, object> responseDictionary)
	{
		Dictionary<string, object> item = (Dictionary<string, object>)responseDictionary["preferences"];
		foreach (KeyValuePair<string, object> keyValuePair in item)
		{
			if (keyValuePair.Key == "ad_free")
			{
				this.CheckAndSetIfIsAdFreeValueIsValid(keyValuePair.Value);
			}
			else if (keyValuePair.Key == "pip_pack")
			{
				this.CheckAndSetIfPipTypeValueIsValid(keyValuePair.Value);
			}
		}
	}

	/// <summary>
	/// null maps to Undetermined, true to NoAds and false to Ads. A value of any other type keeps
	/// the current status, but SetAdFree still rewrites it and posts the notification.
	/// </summary>
	private void CheckAndSetIfIsAdFreeValueIsValid(object isAdFreeValue)
	{
		AdFreeStatus adFree = this.AdFree;
		if (isAdFreeValue == null)
		{
			adFree = AdFreeStatus.Undetermined;
		}
		else if (isAdFreeValue.GetType() == typeof(bool))
		{
			adFree = (!(bool)isAdFreeValue ? AdFreeStatus.Ads : AdFreeStatus.NoAds);
		}
		this.SetAdFree(adFree);
	}

	private void CheckAndSetIfPipTypeValueIsValid(object pipTypeValue)
	{
		if (!this.IsPipTypeValueValid(pipTypeValue))
		{
			return;
		}
		// The cast is safe here because IsPipTypeValueValid accepted only a string.
		this.SetPipType((string)pipTypeValue);
	}

	private bool IsPipTypeValueValid(object pipTypeValue)
	{
		if (pipTypeValue == null || pipTypeValue.GetType() != typeof(string))
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// A string matching neither the color key nor the black key leaves usesColorPips unchanged.
	/// </summary>
	private void SetPipType(string pipType)
	{
		if (pipType == "091e0757-75c4-4ff1-9ecd-b2d6498e7a04")
		{
			this.usesColorPips = true;
		}
		else if (pipType == "4b617b1f-535d-4d98-90c4-789cf1631846")
		{
			this.usesColorPips = false;
		}
	}

	public void Post(Action<ModelResponse> completion)
	{
		// With no uuid there is nothing to send, so it reports Success without a request.
		if (string.IsNullOrEmpty(LocalUser.Instance.uuid))
		{
			completion(ModelResponse.Success);
			return;
		}
		// The payload has the shape {"preferences": {"pip_pack": key}}; the server's result is
		// mapped through ModelResponse as is.
		LanroRia.OAuthRequest oAuthRequest = new LanroRia.OAuthRequest("setPlayerPreferences", this.CreatePostDict());
		LanroRia.Client.MakeRequest(oAuthRequest, (LanroRia.JsonResponse response) => completion(new ModelResponse(response)), false);
	}

	private Dictionary<string, object> CreatePostDict()
	{
		Dictionary<string, object> strs = new Dictionary<string, object>()
		{
			{ "preferences", this.CreatePreferencesDict() }
		};
		return strs;
	}

	private Dictionary<string, object> CreatePreferencesDict()
	{
		Dictionary<string, object> strs = new Dictionary<string, object>()
		{
			{ "pip_pack", this.GetPipTypeColorKey() }
		};
		return strs;
	}

	/// <summary>
	/// Reads LocalUser.Instance.usesColorPips, so the posted value comes from the shared user
	/// instance rather than from this object's field.
	/// </summary>
	private string GetPipTypeColorKey()
	{
		if (LocalUser.Instance.usesColorPips)
		{
			return "091e0757-75c4-4ff1-9ecd-b2d6498e7a04";
		}
		return "4b617b1f-535d-4d98-90c4-789cf1631846";
	}
}
