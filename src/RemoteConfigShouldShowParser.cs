/*
 * Decides from one config dictionary whether a remotely configured item should be shown. Three
 * checks must all pass. The first matches the build number against include and exclude lists, the
 * second the ad-free or ad-supported state, and the third whether the player is a guest or
 * registered. A missing key lets its check pass, so an empty dictionary shows the item.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public class RemoteConfigShouldShowParser
{
	private const string BuildExcludesKey = "dontShowInVersions";
	private const string BuildIncludesKey = "showOnlyInVersions";
	
	private const string AdFreeVersionKey = "showInPaid";
	private const string WithAdsVersionKey = "showInFree";
	
	private const string GuestVersionKey = "showSinglePlayer";
	private const string RegisteredUserVersionKey = "showMultiplayer";
	
	Dictionary<string, object> _dict;
	
	public RemoteConfigShouldShowParser(Dictionary<string, object> dict)
	{
		_dict = dict;
	}
	
	public bool ShouldShow()
	{	
		bool build = ShouldShowInThisBuild();
		bool version = ShouldShowInThisVersion();
		bool playerType = ShouldShowForPlayerType();
		
		if(build && version && playerType)
		{
			return true;
		}
		
		return false;
	}
	
	private bool ShouldShowInThisBuild()
	{
		// Exclusion wins, so a build in both lists is hidden. With only an include list, builds
		// not in it are hidden; with neither list, every build passes.
		if(BuildExcludes != null && IsCurrentBuildExcluded()) return false;
		if(BuildIncludes != null) return IsCurrentBuildIncluded();
		
		return true;
	}
	
	bool _hasTriedBuildExcludes = false;
	List<int> _buildExcludes;
	List<int> BuildExcludes
	{
		get
		{
			// The flag records that the lookup ran, so a null result (no key, or no usable
			// entries) is kept and not looked up again.
			if(!_hasTriedBuildExcludes)
			{
				_hasTriedBuildExcludes = true;
				_buildExcludes = GetIntList(BuildExcludesKey);
			}
			
			return _buildExcludes;
		}
	}
	
	bool _hasTriedBuildIncludes = false;
	List<int> _buildIncludes;
	List<int> BuildIncludes
	{
		get
		{
			if(!_hasTriedBuildIncludes)
			{
				_hasTriedBuildIncludes = true;
				_buildIncludes = GetIntList(BuildIncludesKey);
			}
			
			return _buildIncludes;
		}
	}
	
	List<int> GetIntList(string key)
	{
		List<object> temp = null;
		List<int> intList = null;
		if(_dict.GetValueIfExists(key, ref temp))
		{
			intList = new List<int>();
			foreach(var o in temp)
			{
				try
				{
					// Entries that can't convert are logged and skipped; e.g. [330, "x", 331]
					// yields [330, 331].
					int i = Convert.ToInt32(o);
					intList.Add(i);
				}
				catch(Exception e)
				{
					Debug.LogError(e.ToString());
				}
			}
			
			// A list with no usable entries becomes null and counts as absent; e.g. an include
			// list of ["x"] lets every build pass.
			if(intList.Count == 0) intList = null;
		}
		
		return intList;
	}
	
	bool IsCurrentBuildExcluded()
	{
		return IsCurrentVersionInList(BuildExcludes);
	}
	
	bool IsCurrentBuildIncluded()
	{
		return IsCurrentVersionInList(BuildIncludes);
	}
	
	bool IsCurrentVersionInList(List<int> versions)
	{
		if(versions == null) return false;
		
		foreach(int v in versions) 
		{
			// The current build is matched against the literal 331.
			if (v == 331) return true;
		}
		
		return false;
	}
	
	bool ShouldShowInThisVersion()
	{
		if(Session.Instance.IsAdFree) return ShowInAdFree();
		return ShowInWithAds();
	}
	
	bool ShowInAdFree()
	{
		return ShowForVersionKey(AdFreeVersionKey);
	}
	
	bool ShowInWithAds()
	{
		return ShowForVersionKey(WithAdsVersionKey);
	}
	
	bool ShouldShowForPlayerType()
	{
		// Guest is checked first; a session that is neither guest nor registered passes.
		if(Session.Instance.IsGuest) return ShowGuest();
		if(Session.Instance.IsRegisteredUser) return ShowRegisteredUser();
		
		return true;
	}
	
	bool ShowGuest()
	{
		return ShowForVersionKey(GuestVersionKey);
	}
	
	bool ShowRegisteredUser()
	{
		return ShowForVersionKey(RegisteredUserVersionKey);
	}
	
	bool ShowForVersionKey(string key)
	{
		bool temp = true;
		// A missing key means show; when the key is present, its value decides.
		if(_dict.GetValueIfExists(key, ref temp))
		{
			return temp;
		}

		return true;
	}
}
