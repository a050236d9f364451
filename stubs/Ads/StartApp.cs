// Stand-in for the StartApp plugin (StartApp.StartAppWrapper and its listeners): a blank interstitial.
namespace StartApp
{
	public class StartAppWrapper
	{
		public interface AdEventListener
		{
			void onReceiveAd();
			void onFailedToReceiveAd();
		}

		public interface AdDisplayListener
		{
			void adHidden();
			void adDisplayed();
			void adClicked();
		}

		static bool _hasAd;

		public static void loadAd(AdEventListener listener)
		{
			if (listener == null) return;
			BlankAd.Print("StartApp interstitial requested");
			// Every load here reports a received ad; the StartApp SDK can also answer
			// onFailedToReceiveAd.
			BlankAd.Later(() => { _hasAd = true; listener.onReceiveAd(); });
		}

		public static bool showAd(AdDisplayListener listener)
		{
			if (!_hasAd || listener == null) return false;
			_hasAd = false;
			listener.adDisplayed();
			BlankAd.ShowFullScreen("StartApp interstitial", completed => listener.adHidden());
			return true;
		}
	}
}

public class StartAppWrapperiOS
{
	public class STAInterstitialProperties { }
}
