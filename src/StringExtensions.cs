using UnityEngine;

public static class StringExtensions
{
	/// <summary>
	/// Gets a masked version of the string. Usful for password fields.
	/// </summary>
	/// <param name="stringToMask"></param>
	/// <param name="startIndex"></param>
	/// <returns></returns>
	public static string Mask(this string stringToMask, int startIndex = 0)
	{
		if (string.IsNullOrEmpty(stringToMask)) {
			return string.Empty;
		}
		
		return Mask(stringToMask, startIndex, stringToMask.Length - startIndex);
	}

	/// <summary>
	/// Gets a masked version of the string. Usful for password fields.
	/// </summary>
	/// <param name="stringToMask"></param>
	/// <param name="startIndex"></param>
	/// <param name="length"></param>
	/// <returns></returns>
	public static string Mask(this string stringToMask, int startIndex, int length) 
	{
		if (string.IsNullOrEmpty(stringToMask)) {
			return string.Empty;
		}
		
		if (length < 0 || length > stringToMask.Length ||
			startIndex < 0 || startIndex >= stringToMask.Length || 
			stringToMask.Length - startIndex < length) {
			
			Debug.LogError(string.Format("Index out of range"));
			return string.Empty;
		}
		
		char[] chars = stringToMask.ToCharArray();
		
		for (int i = 0; i < length; ++i) {
			chars[startIndex + i] = '*';
		}
		
		return new string(chars);
	}
}
