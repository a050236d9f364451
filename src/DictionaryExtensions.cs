/*
 * Adds helpers to Dictionary for typed lookups in string-keyed object maps, insert-or-replace,
 * text rendering for logs and URL query strings, and copying keys or values into arrays.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class DictionaryExtensions
{
	public static bool ContainsKey <T>(this Dictionary <string, object> dict, string key)
	{
		// Matches the exact runtime type, so a value whose type is a subclass of T, or a null
		// value, gives false.
		if (!string.IsNullOrEmpty(key) && dict.ContainsKey(key) && dict[key] != null && dict[key].GetType() == typeof(T)) {
			return true;	
		} else {
			return false;
		}
	}

	public static void AddOrUpdate <TKey, TValue>(this Dictionary <TKey, TValue> dict, TKey key, TValue value)
	{
		if (dict.ContainsKey(key)) {
			dict[key] = value;
		} else {
			dict.Add(key, value);
		}
	}
	
	public static bool GetValueIfExists <T>(this Dictionary <string, object> dict, string key, ref T val)
	{
		object o;
		if (dict.TryGetValue(key, out o)) {
			if (o == null) {
				// A key stored with null counts as found and yields default(T), unlike the typed
				// ContainsKey above; a value of another type leaves val untouched and returns
				// false.
				val = default(T);
				return true;
			} else if (o is T) {
				val = (T)o;
				return true;
			}
		}
		return false;
	}
	
	public static string ToFriendlyString <TKey, TValue>(this Dictionary <TKey, TValue> dict)
	{
		string s = string.Empty;
		foreach (KeyValuePair <TKey, TValue> pair in dict) {
			s += string.Format("{0} : {1} , ", (pair.Key == null ? "NULL" :  pair.Key.ToString()), (pair.Value == null ? "NULL" : pair.Value.ToString()));
		}
		return s;
	}
	
	public static string ToURLString <TKey, TValue>(this Dictionary <TKey, TValue> dict)
	{
		string s = string.Empty;
		int i = 0;
		foreach (KeyValuePair <TKey, TValue> pair in dict) {
			// The separator depends only on position, so a pair with a null key or value adds
			// nothing but keeps its ampersand; an empty dictionary gives just "?".
			if (i > 0) {
				s += "&";
			}
			if (pair.Key != null && pair.Value != null) {
				s += string.Format("{0}={1}", WWW.EscapeURL(pair.Key.ToString()), WWW.EscapeURL(pair.Value.ToString()));
			}
			++i;
		}
		return "?" + s;
	}

	public static TKey[] KeysArray <TKey, TValue>(this Dictionary <TKey, TValue> dict)
	{		
		TKey[] keyArray = new TKey[dict.Count];
		dict.Keys.CopyTo(keyArray, 0);
		return keyArray;
	}
	
	public static TValue [] ValuesArray <TKey, TValue>(this Dictionary <TKey, TValue> dict)
	{
		TValue[] valueArray = new TValue[dict.Count];
		dict.Values.CopyTo(valueArray, 0);
		return valueArray;
	}
}
