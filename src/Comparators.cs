using System;

/// <summary>
/// Comparisons for List.Sort.
/// </summary>
public static class Comparators
{
	/// <summary>
	/// Newest first; entries with no date go after every dated one.
	/// </summary>
	public static int CompareByNullableDateTime(DateTime? x, DateTime? y)
	{
		if (x == null || y == null)
		{
			return (x == null ? 1 : 0) - (y == null ? 1 : 0);
		}
		return y.Value.CompareTo(x.Value);
	}
}
