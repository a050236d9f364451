// Stand-in for Prime31's Etcetera Android plugin: prints the web views, composers, alerts, review prompts and local notifications it is asked for.
using System.Collections.Generic;

namespace Prime31
{
	public class AndroidNotificationConfiguration
	{
		public long secondsFromNow;
		public string title;
		public string subtitle;
		public string tickerText;
		public string extraData;

		public AndroidNotificationConfiguration(long secondsFromNow, string title, string subtitle, string tickerText)
		{
			this.secondsFromNow = secondsFromNow;
			this.title = title;
			this.subtitle = subtitle;
			this.tickerText = tickerText;
		}
	}

	public static class EtceteraAndroid
	{
		static readonly HashSet<int> _scheduled = new HashSet<int>();
		static int _lastNotificationId;

		public static void inlineWebViewShow(string url, int x, int y, int width, int height)
		{
			UnityEngine.Handset.Show(string.Format("web inline {0} at {1},{2} {3}x{4}", url, x, y, width, height));
		}

		public static void inlineWebViewClose() { UnityEngine.Handset.Show("web inline closed"); }

		public static void inlineWebViewSetUrl(string url) { UnityEngine.Handset.Show("web inline " + url); }

		public static void inlineWebViewSetFrame(int x, int y, int width, int height)
		{
			UnityEngine.Handset.Show(string.Format("web inline frame {0},{1} {2}x{3}", x, y, width, height));
		}

		public static void showCustomWebView(string url, bool disableTitle, bool disableBackButton) { UnityEngine.Handset.Show("web " + url); }

		public static void showEmailComposer(string toAddress, string subject, string text, bool isHTML)
		{
			UnityEngine.Handset.Show(string.Format("email to: {0} | subject: {1} | {2}", toAddress, subject, text));
		}

		/// <summary>
		/// Always true here, while the real call reports whether the device can send SMS.
		/// </summary>
		public static bool isSMSComposerAvailable() { return true; }

		public static void showSMSComposer(string body) { UnityEngine.Handset.Show("sms " + body); }

		public static void showAlert(string title, string message, string positiveButton)
		{
			UnityEngine.Handset.Show(string.Format("alert {0}: {1} [{2}]", title, message, positiveButton));
		}

		public static void showAlert(string title, string message, string positiveButton, string negativeButton)
		{
			UnityEngine.Handset.Show(string.Format("alert {0}: {1} [{2}] [{3}]", title, message, positiveButton, negativeButton));
		}

		public static void askForReviewNow(string title, string message, bool isAmazonAppStore)
		{
			UnityEngine.Handset.Show(string.Format("review {0}: {1}", title, message));
		}

		public static void askForReview(int launchesUntilPrompt, int hoursUntilFirstPrompt, int hoursBetweenPrompts, string title, string message, bool isAmazonAppStore)
		{
			// Prints on every call; the launch and hour thresholds are only printed, not counted.
			UnityEngine.Handset.Show(string.Format("review {0}: {1} (after {2} launches, {3} h, every {4} h)", title, message, launchesUntilPrompt, hoursUntilFirstPrompt, hoursBetweenPrompts));
		}

		public static int scheduleNotification(AndroidNotificationConfiguration config)
		{
			// Ids count up from 1, and nothing is scheduled or ever fires: the notification is
			// only printed.
			int id = ++_lastNotificationId;
			_scheduled.Add(id);
			UnityEngine.Handset.Show(string.Format("notification #{0} in {1} s: {2} | {3} | {4}", id, config.secondsFromNow, config.title, config.subtitle, config.extraData));
			return id;
		}

		public static void cancelNotification(int notificationId)
		{
			if (_scheduled.Remove(notificationId)) UnityEngine.Handset.Show("notification #" + notificationId + " cancelled");
		}

		public static void cancelAllNotifications()
		{
			UnityEngine.Handset.Show("notification all cancelled (" + _scheduled.Count + " scheduled)");
			_scheduled.Clear();
		}
	}
}
