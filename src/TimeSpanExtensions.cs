/*
 * Turns an elapsed TimeSpan into a rough "... ago" phrase by checking fixed thresholds from
 * smallest to largest and rounding in the matching unit.
 */
using System;

public static class TimeSpanExtensions
{
	public static string ToFriendlyString(this TimeSpan timeSpan)
	{	
		if (timeSpan.TotalSeconds < 0) {
			return "---";
		}
		
		// TimeSpan is too small to print properly (or time is screwy)
		// Return some small value
		if (timeSpan.TotalSeconds < 2) {
			return "1 second ago";
		}
		
		if (timeSpan.TotalMinutes < 1f) {
			return (int)Math.Round(timeSpan.TotalSeconds) + " seconds ago";
		}
		
		if (timeSpan.TotalMinutes < 1.6f) {
			return "1 minute ago";
		}
		
		// Between 1.6 and 50 minutes the count is rounded, e.g. 1.7 minutes prints "2 minutes
		// ago".
		if (timeSpan.TotalMinutes < 50) {
			return (int)Math.Round(timeSpan.TotalMinutes) + " minutes ago";
		}
		
		if (timeSpan.TotalMinutes < 90) {
			return "1 hour ago";
		}
		
		if (timeSpan.TotalHours < 24) {
			return (int)Math.Round(timeSpan.TotalHours) + " hours ago";
		}
		
		// Math.Round rounds halves to even, so 36 hours (1.5 days) prints "2 days ago" and 60
		// hours (2.5 days) prints "2 days ago" as well.
		if (timeSpan.TotalDays < 6.4f) {
			return (int)Math.Round(timeSpan.TotalHours / 24) + " days ago";
		}
		
		if (timeSpan.TotalDays < 11) {
			return "1 week ago";
		}
		
		if (timeSpan.TotalDays < 28) {
			return (int)Math.Round(timeSpan.TotalDays / 7) + " weeks ago";
		}
		
		if (timeSpan.TotalDays < 45) {
			return "1 month ago";
		}
		
		if (timeSpan.TotalDays < 340) {
			return (int)Math.Round(timeSpan.TotalDays / 30) + " months ago";
		}
		
		if (timeSpan.TotalDays < 675) {
			return "1 year ago";
		}
		return (int)Math.Round(timeSpan.TotalDays / 365) + " years ago";
	}
}
