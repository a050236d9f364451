using System.Text;

using CodeStage.AntiCheat.ObscuredTypes;
using Melvenex;
using MiniJSON;

public class RemoteConfig
{		
	public RemoteConfig()
	{
		// Defaults apply until a cached or server config overrides them; values are in seconds.
		this.ConfigRefreshTime = 300f;
		this.PassivePollingFrequency = 6f;
		this.OnlinePollingFrequency = 3.5f;
		this.LivePollingFrequency = 3f;
		this.BlitzMatchmakingPollingFrequency = 2f;
		this.BlitzTimePerTurn = 60f;
		this.BlitzInitialGracePeriod = 2f;
        this.RematchPollingFrequency = 5f;
        this.MultiplayerMovesPerInterstitial = 6;
        this.HouseAdInterstitialFrequency = 4;
        this.BannerAdRefreshRate = 30f;	  // seconds
        // All ad types stay off unless the server's ad switches enable them.
        this.BannerAdsEnabled = false;
        this.InterstitialAdsEnabled = false;
        this.VideoAdsEnabled = false;
        this.NativeAdsEnabled = false;
	}

	// How often to check for a configuration update.
	public float ConfigRefreshTime { get; set; }

	// How often to check for a new state when the gameboard is in the foreground.
	public float PassivePollingFrequency { get; set; }

	// How often to check for a new state when the user is online on the board.
	public float OnlinePollingFrequency { get; set; }

	// How often to check for a new state when the user is live on the board.
	public float LivePollingFrequency { get; set; }

	// How often to check for a new game when doing blitz matchmaking.
	public float BlitzMatchmakingPollingFrequency { get; set; }

	// The foreground time of a blitz-mode turn before auto-resign becomes available.
	public float BlitzTimePerTurn { get; set; }

	// The initial time of a game in which the auto-resign countdown is not available.
	public float BlitzInitialGracePeriod { get; set; }

    // How often to poll for results waiting for a rematch.
    public float RematchPollingFrequency { get; set; }

    // How many moves to play before the interstitial shows.
    public int MultiplayerMovesPerInterstitial { get; set; }

    /// <summary>
    /// Only read by code not shown here; its unit is not set in this file.
    /// </summary>
    public int HouseAdInterstitialFrequency { get; set; }
    
    public float BannerAdRefreshRate { get; set; }

    public bool NeedsMandatoryUpdate { get; set; }

    public bool BannerAdsEnabled { get; set; }

    public bool InterstitialAdsEnabled { get; set; }

    public bool VideoAdsEnabled { get; set; }

    public bool NativeAdsEnabled { get; set; }
    
	/// <summary>
	/// Lacks override, so this hides object.ToString instead of overriding it. It runs only when
	/// called on a RemoteConfig-typed reference.
	/// </summary>
	public string ToString()
	{
		StringBuilder builder = new StringBuilder();
		builder.AppendFormat("ConfigRefreshTime: {0}\n", ConfigRefreshTime);
		builder.AppendFormat("PassivePollingFrequency: {0}\n", PassivePollingFrequency);
		builder.AppendFormat("OnlinePollingFrequency: {0}\n", OnlinePollingFrequency);
		builder.AppendFormat("LivePollingFrequency: {0}\n", LivePollingFrequency);
		builder.AppendFormat("BlitzMatchmakingPollingFrequency: {0}\n", BlitzMatchmakingPollingFrequency);
		builder.AppendFormat("BlitzTimePerTurn: {0}\n", BlitzTimePerTurn);
		builder.AppendFormat("BlitzInitialGracePeriod: {0}\n", BlitzInitialGracePeriod);
        builder.AppendFormat("RematchPollingFrequency: {0}\n", RematchPollingFrequency);
        builder.AppendFormat("MultiplayerMovesPerInterstitial: {0}\n", MultiplayerMovesPerInterstitial);
        builder.AppendFormat("HouseAdInterstitialFrequency: {0}\n", HouseAdInterstitialFrequency);
        builder.AppendFormat("BannerAdRefreshRate: {0}\n", BannerAdRefreshRate);
        builder.AppendFormat("NeedsMandatoryUpdate: {0}\n", NeedsMandatoryUpdate);
        builder.AppendFormat("BannerAdsEnabled: {0}\n", BannerAdsEnabled);
        builder.AppendFormat("InterstitialAdsEnabled: {0}\n", InterstitialAdsEnabled);
        builder.AppendFormat("VideoAdsEnabled: {0}\n", VideoAdsEnabled);
        builder.AppendFormat("NativeAdsEnabled: {0}\n", NativeAdsEnabled);
		return builder.ToString();
	}
}
