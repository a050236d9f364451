/*
 * Builds invite and share messages for Facebook, Twitter, email and SMS and hands them to platform
 * dialog wrappers. Facebook flows first connect and stop quietly if the session is still not
 * authorised. For registered users each flow asks LocalUser for an invite URL and writes the
 * message inside that callback, falling back to the display name or username when the request
 * fails. Other users get a fixed text with the site link. GameResultMessage formats a finished
 * game's score line for the two result-sharing methods.
 */
using UnityEngine;
using System.Collections.Generic;

public class SocialSharing
{	
	public static void InviteViaFacebook(System.Action completion)
	{
		Session.Instance.ConnectToFacebook(delegate {
			// Runs after the connect attempt; the invite dialog and completion are skipped unless
			// authorisation succeeded.
			if (!Session.Instance.IsFacebookAuthed) {
				return;
			}

			Dictionary <string, string> data = new Dictionary <string, string> ();			
			data.Add("title", "Domino!");
			data.Add("message", "Play me in Domino!");
			FacebookManager.ShowAppRequestDialog(data);

			if (completion != null) {
				completion();
			}
		});
	}
	
	public static void InviteViaEmail()
	{
		string subject = "Check out Domino!";

		if (Session.Instance.IsRegisteredUser) {
			// The body is composed in the callback, so the composer opens only once the invite URL
			// request reports back.
			LocalUser.Instance.GetBranchInviteURL(delegate(ModelResponse response, string invitationURL) {
				string body;
				if (response.IsSuccess) {
					body = string.Format("Click here to play me in Domino! available on iOS and Android! \n\n {0}", invitationURL);
				} else {
					// On failure the message ends with the user's short display name instead of a
					// link.
					body = string.Format("Click here to play me in Domino! available on iOS and Android! \n\n{0}", LocalUser.Instance.ShortDisplayName);
				}
				EtceteraWrapper.ShowEmailComposer(string.Empty, subject, body, false);
			});
		} else {
			string body = string.Format("It's the best Dominoes app on iOS and Android! {0}", "http://domino.example");
			EtceteraWrapper.ShowEmailComposer(string.Empty, subject, body, false);
		}
	}
	
	public static void InviteViaSMS()
	{
		if (Session.Instance.IsRegisteredUser) {
			LocalUser.Instance.GetBranchInviteURL(delegate(ModelResponse response, string invitationURL) {
				string message;
				if (response.IsSuccess) {
					message = string.Format("Play me in Domino! available on iOS and Android! \n\n {0}", invitationURL);
				} else {
					message = string.Format("Play me in Domino! available on iOS and Android! \n\n {0}", LocalUser.Instance.username);
				}
				EtceteraWrapper.ShowSMSComposer(message);
			});
		} else {
			string message = string.Format("It's the best Dominoes app on iOS and Android! {0}", "http://domino.example");
			EtceteraWrapper.ShowSMSComposer(message);
		}
	}
	
	public static void ShareViaFacebook(System.Action completion)
	{
		Session.Instance.ConnectToFacebook(delegate {
			if (!Session.Instance.IsFacebookAuthed) {
				return;
			}

			string title = "Domino!";
			string description = "Multiplayer Dominoes on iOS and Android";
			string link = "http://domino.example";
			string photoURL = "http://domino-game-files.example/facebook-image.png";

			// Registered users get a personal message with their invite link or username; other
			// users get the fixed description.
			if (Session.Instance.IsRegisteredUser) {
				LocalUser.Instance.GetBranchInviteURL(delegate(ModelResponse response, string invitationURL) {
					string message;
					if (response.IsSuccess) {
						message = string.Format("Click here to play me in Domino! {0}", invitationURL);
					} else {
						message = string.Format("Play me in Domino! My username is {0}", LocalUser.Instance.username);
					}
					FacebookManager.ShowFeedDialog(title, message, link, photoURL);
				});
			} else {
				FacebookManager.ShowFeedDialog(title, description, link, photoURL);					
			}

			// Reached right after the invite URL request starts, so for a registered user
			// completion may run before the feed dialog opens.
			if (completion != null) {
				completion();
			}
		});
	}
	
	public static void ShareViaTwitter()
	{
		string tweet;
		if (Session.Instance.IsRegisteredUser) {
			LocalUser.Instance.GetBranchInviteURL(delegate(ModelResponse response, string invitationURL) {
				if (response.IsSuccess) {
					tweet = string.Format("Click here to play me in Domino! {0}\n\nAvailable on iOS and Android! #dominoes #Melvenex", invitationURL);
				} else {
					tweet = string.Format("Play me in Domino! My username is \"{0}\"!\n\nAvailable on iOS and Android! #dominoes #Melvenex", LocalUser.Instance.username);
				}
				TwitterWrapper.ShowTweetComposer(tweet, null, null, null);
			});
		} else {
			// With no account there is no personal text, so the site link and related account go
			// as separate intent parameters.
			tweet = "Domino! Available on iOS and Android. #dominoes #Melvenex";
			TwitterWrapper.ShowTweetComposer(tweet, null, "http://domino.example", "dominoByMelvenex");
		}
	}
	
	public static void ShowFacebookPage()
	{
		string url = "https://www.facebook.com/pages/Domino/100000000000000";
		EtceteraWrapper.ShowWebPage(url, false, false, string.Empty);
	}

	public static void ShareGameResultOnFacebook(Match match, Game game)
	{		
		Session.Instance.ConnectToFacebook(delegate {
			if (!Session.Instance.IsFacebookAuthed) {
				return;
			}

			string title = "Domino!";
			string link = "http://domino.example";
			string photoURL = "http://domino-game-files.example/facebook-image.png";

			// Unlike ShareViaFacebook there is no completion callback; the dialog opens from
			// whichever branch runs.
			if (Session.Instance.IsRegisteredUser) {
				LocalUser.Instance.GetBranchInviteURL(delegate(ModelResponse response, string invitationURL) {
					string message;
					if (response.IsSuccess) {
						message = GameResultMessage(match, game, false, invitationURL);
					} else {
						// With a null URL, GameResultMessage falls back to the username, since
						// this branch runs only for registered users.
						message = GameResultMessage(match, game, false, null);
					}
					FacebookManager.ShowFeedDialog(title, message, link, photoURL);
				});
			} else {
				string message = GameResultMessage(match, game, false, null);
				FacebookManager.ShowFeedDialog(title, message, link, photoURL);					
			}
		});
	}

	public static void ShareGameResultOnTwitter(Match match, Game game)
	{
		if (Session.Instance.IsRegisteredUser) {
			LocalUser.Instance.GetBranchInviteURL(delegate(ModelResponse response, string invitationURL) {
				string message;
				if (response.IsSuccess) {
					message = GameResultMessage(match, game, true, invitationURL);
				} else {
					message = GameResultMessage(match, game, true, null);
				}
				TwitterWrapper.ShowTweetComposer(message, null, null, null);
			});
		} else {
			string message = GameResultMessage(match, game, true, null);
			TwitterWrapper.ShowTweetComposer(message, null, null, null);
		}
	}
	
	private static string GameResultMessage(Match match, Game game, bool isTweet, string invitationURL)
	{
		MultiplayerMatch mpMatch = match as MultiplayerMatch;
		AIMatch aiMatch = match as AIMatch;

		// A tie counts as a win, so equal scores print "beat".
		bool goodWon = true;
		if (game.GoodGuy.Score < game.BadGuy.Score) {
			goodWon = false;
		} 
		
		string badName = "my opponent";
		// A multiplayer opponent's username overrides the AI name; any other kind of match keeps
		// "my opponent".
		if (aiMatch != null) {
			badName = aiMatch.ComputerName();
		}
		
		if (mpMatch != null) {
			badName = mpMatch.OpponentUsername;
		}
		
		// The invite link takes priority; a registered user without one gets their username, and
		// anyone else gets no suffix.
		string invitationString = string.Empty;
		if (invitationURL != null) {
			invitationString = string.Format(" Play me: {0}", invitationURL);
		} else if (Session.Instance.IsRegisteredUser) {
			invitationString = string.Format(" Play me! My username is \"{0}\"", LocalUser.Instance.username);
		}

		string tweetTags = string.Empty;
		string tweetLink = string.Empty;
		// Only tweets get the hashtags and site link, appended after the invitation text.
		if (isTweet) {
			tweetTags = " #dominoes #Melvenex ";
			tweetLink = "http://domino.example";
		}
		
		return string.Format("I just {0} {1} {2}-{3} in Domino!{4}{5}{6}", (goodWon ? "beat" : "lost to"), badName, game.GoodGuy.Score, game.BadGuy.Score, invitationString, tweetTags, tweetLink);		
	}
}
