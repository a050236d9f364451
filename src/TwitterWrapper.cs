/*
 * Opens the Twitter tweet intent in a web page with the given text, link and related account as
 * escaped query parameters; the other methods do nothing, and IsLoggedIn always returns false.
 */
using UnityEngine;
using System.Text;

public class TwitterWrapper
{
	public static void Init(string consumerKey, string consumerSecret)
	{
	}
	
	public static bool IsLoggedIn()
	{
		return false;
	}
	
	public static void Login()
	{
	}
	
	public static void Logout()
	{
	}
	
	public static void PostStatusUpdate(string status, string imagePath = "")
	{
	}
	
	public static void ShowTweetComposer(string status, string imagePath, string link, string related)
	{
		StringBuilder url = new StringBuilder();
		url.Append("https://twitter.com/intent/tweet");

		// The question mark is added only when a parameter follows; text "Hi" with related "x"
		// gives the query "?text=Hi&related=x".
		if (!string.IsNullOrEmpty(status) || !string.IsNullOrEmpty(link) || !string.IsNullOrEmpty(related)) {
			url.Append("?");
		}

		if (!string.IsNullOrEmpty(status)) {
			url.AppendFormat("text={0}&", WWW.EscapeURL(status));
		}

		if (!string.IsNullOrEmpty(link)) {
			url.AppendFormat("url={0}&", WWW.EscapeURL(link));
		}

		if (!string.IsNullOrEmpty(related)) {
			url.AppendFormat("related={0}", WWW.EscapeURL(related));
		}
		
		EtceteraWrapper.ShowWebPage(url.ToString(), true, true, string.Empty);
	}
}
