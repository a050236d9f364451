/*
 * Shuffles a List<T> in place using one shared System.Random.
 */
using System.Collections.Generic;

public static class ListExtensions
{
	static System.Random _random = new System.Random();

	/// <summary>
	/// Fisher-Yates shuffle, in place.
	/// </summary>
	public static void Shuffle <T>(this List<T> list)
	{
		for (int n = list.Count - 1; n > 0; n--) {
			// Next(n + 1) gives 0 to n, so the item may stay where it is.
			int k = _random.Next(n + 1);
			T value = list[k];
			list[k] = list[n];
			list[n] = value;
		}
	}
}
