/*
 * Keeps one shared record of the signed-in Facebook user and fills it either from ObscuredPrefs or
 * from a Graph "me" request. It also loads the user's friends and granted permissions. Fetch reads
 * the cache first unless forced, and goes to the network only when forced or when no ID is known.
 * A successful request writes the four profile fields back through Save. Clear deletes the stored
 * keys and flags the singleton, so the next Instance read builds a fresh object.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using System;
using System.Collections.Generic;

public class LocalFacebookUser : FacebookUser
{
	private const string IDKey = "LocalFacebookUser.IDKey";

	private const string FirstNameKey = "LocalFacebookUser.FirstNameKey";

	private const string NameKey = "LocalFacebookUser.NameKey";

	private const string ImageURLKey = "LocalFacebookUser.ImageURLKey";

	public Dictionary<string, FacebookUser> Friends;

	public List<string> FriendsFacebookIDs;

	private static LocalFacebookUser instance;

	private static object syncRoot = new object();

	private static bool _shouldClear = false;

	private LocalFacebookUser()
	{
	}

	public static LocalFacebookUser Instance
	{
		get
		{
			// A pending Clear drops the old object here. Callers still holding the earlier
			// reference keep its in-memory fields, while new reads get an empty user.
			if (_shouldClear)
			{
				instance = null;
				_shouldClear = false;
			}
			if (instance == null)
			{
				lock (syncRoot)
				{
					// The second check inside the lock means two threads that both passed the
					// first check still create only one instance.
					if (instance == null)
					{
						instance = new LocalFacebookUser();
					}
				}
			}
			return instance;
		}
	}

	public static void Clear()
	{
		// The stored keys are deleted through the current instance, but its in-memory fields stay
		// set until the next Instance read replaces the object.
		Instance.Reset();
		_shouldClear = true;
	}

	public void Fetch(bool force, Action<ModelResponse> completion)
	{
		if (!force)
		{
			Load();
		}
		// For example, if an unforced call makes Load find a stored ID, success is reported
		// without any request; if no ID is stored or set, the request runs.
		if (force || string.IsNullOrEmpty(ID))
		{
			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			dictionary.Add("fields", "name,id,email,first_name");
			Dictionary<string, string> parameters = dictionary;
			FacebookManager.MakeGraphRequest("me", global::Facebook.Unity.HttpMethod.GET, parameters, delegate(ModelResponse response, Dictionary<string, object> data)
			{
				if (response.IsSuccess)
				{
					if (SetProperties(data))
					{
						// The callback runs before Save, so if it throws, the fetched values are
						// not persisted.
						completion.Invoke(ModelResponse.Success);
						Save();
					}
					else
					{
						// A transport success whose data SetProperties rejects is reported as
						// Fail, and nothing is saved.
						completion.Invoke(ModelResponse.Fail);
					}
				}
				else
				{
					completion.Invoke(response);
				}
			});
		}
		else
		{
			completion.Invoke(ModelResponse.Success);
		}
	}

	public void Save()
	{
		ObscuredPrefs.SetString(IDKey, ID);
		ObscuredPrefs.SetString(FirstNameKey, FirstName);
		ObscuredPrefs.SetString(NameKey, Name);
		ObscuredPrefs.SetString(ImageURLKey, ImageURL);
	}

	public void Load()
	{
		string @string = ObscuredPrefs.GetString(IDKey);
		// Empty stored values are skipped, so Load never blanks a field already set.
		if (!string.IsNullOrEmpty(@string))
		{
			ID = @string;
		}
		string string2 = ObscuredPrefs.GetString(FirstNameKey);
		if (!string.IsNullOrEmpty(string2))
		{
			FirstName = string2;
		}
		string string3 = ObscuredPrefs.GetString(NameKey);
		if (!string.IsNullOrEmpty(string3))
		{
			Name = string3;
		}
		string string4 = ObscuredPrefs.GetString(ImageURLKey);
		if (!string.IsNullOrEmpty(string4))
		{
			ImageURL = string4;
		}
	}

	public void Reset()
	{
		ObscuredPrefs.DeleteKey(IDKey);
		ObscuredPrefs.DeleteKey(FirstNameKey);
		ObscuredPrefs.DeleteKey(NameKey);
		ObscuredPrefs.DeleteKey(ImageURLKey);
	}

	public void FetchFriends(Action<ModelResponse> completion)
	{
		// Both collections are replaced at call start and stay empty until the fetcher's callback
		// fills them.
		Friends = new Dictionary<string, FacebookUser>();
		FriendsFacebookIDs = new List<string>();
		FacebookFriendsFetcher facebookFriendsFetcher = new FacebookFriendsFetcher();
		facebookFriendsFetcher.FetchAllFriends(delegate(ModelResponse response, FacebookUser[] friends)
		{
			if (response.IsSuccess && friends != null)
			{
				foreach (FacebookUser facebookUser in friends)
				{
					// Duplicate IDs keep the first user, and the ID list follows first-seen order
					// without repeats.
					if (!Friends.ContainsKey(facebookUser.ID))
					{
						Friends.Add(facebookUser.ID, facebookUser);
						FriendsFacebookIDs.Add(facebookUser.ID);
					}
				}
			}
			completion.Invoke(response);
		});
	}

	public void FetchPermissions(Action<ModelResponse, List<FacebookPermission>> completion)
	{
		Dictionary<string, string> parameters = new Dictionary<string, string>();
		FacebookManager.MakeGraphRequest("me/permissions", global::Facebook.Unity.HttpMethod.GET, parameters, delegate(ModelResponse response, Dictionary<string, object> data)
		{
			if (response.IsSuccess && data != null)
			{
				List<FacebookPermission> obj = new List<FacebookPermission>();
				List<object> list = data["data"] as List<object>;
				if (list == null)
				{
					// A "data" entry that is not a list yields the success response with a null
					// list.
					completion.Invoke(response, null);
				}
				else
				{
					foreach (object item in list)
					{
						Dictionary<string, object> data2 = item as Dictionary<string, object>;
						// Entries that are not dictionaries are skipped without error.
						if (data2 != null)
						{
							FacebookPermission facebookPermission = new FacebookPermission(data2);
							obj.Add(facebookPermission);
						}
					}
					completion.Invoke(response, obj);
				}
			}
			else
			{
				completion.Invoke(response, null);
			}
		});
	}
}
