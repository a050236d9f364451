/*
 * Coordinates the next-game and challenge call-to-action panels and the native ad panel shown with
 * them, so that only one panel is up at a time. Show either opens the requested panel at once or,
 * if one is already up, stores the request and hides everything; the hide-complete callback then
 * replays the stored request. When the player closes the panels through the close button or the
 * collider, a keep-hidden flag blocks Show until the reveal control is tapped, which clears the
 * flag and shows the last panel and match again. Each enable resets the ad service and requests
 * next-game ads, and the thumbnail switches between loading, native and house-ad display as the
 * service reports.
 */
using UnityEngine;

using Ads.NativeAds;

public class CTAViewManager : BehaviourBase
{
    /// <summary>
    /// These four flags name the bool arguments of HideAll, so call sites read as Animated or
    /// KeepHidden instead of bare true or false.
    /// </summary>
    public static bool NotAnimated = false;
    public static bool Animated = true;
    public static bool DontKeepHidden = false;
    public static bool KeepHidden = true;

    public float NextGameCTAHeight
    {
        get { return nextGameCTAView.viewFrame.Size.y; }
    }

    public float NextGameAdHeight
    {
        get
        {
            // CellHeight is nullable; when the thumbnail reports no height, the property returns
            // 0.
            var height = _nativeAdThumbnail.CellHeight;
            return height.HasValue ? height.Value : 0;
        }
    }

    /// <summary>
    /// None is the starting value of both the current and the pending view; Show given None records
    /// it but opens no panel.
    /// </summary>
    public enum CTAView
    {
        NewGame = 0,
        NextGame = 1,
        ChallengeGame = 2,
        None = 3,
    }

    public NextGameCTAView nextGameCTAView;
    public NextGameAdView nextGameAdView;
    public ChallengeGameCTAView challengeGameCTAView;
    public RevealCTAView revealCTAView;
    public GameObject closeCollider;

    private tk2dUIItem _uiItem;

    public PlayerHand playerHand;

    /// <summary>
    /// Records the view and match last shown directly, and RevealCTAView reuses them to bring the
    /// panel back.
    /// </summary>
    private CTAView _currentCTAView = CTAView.None;
    private MultiplayerMatch _currentMatch;

    /// <summary>
    /// Holds a request that arrived while a panel was up; CTADidHide replays it and then clears it.
    /// </summary>
    private CTAView _needToShowCTAView = CTAView.None;
    private MultiplayerMatch _needToShowMatch;

    /// <summary>
    /// _keepHidden blocks Show, _willShow makes the DidShow work run once per show, _isShowing
    /// lasts from WillShow until DidHide, and _needToShow marks a queued request.
    /// </summary>
    private bool _keepHidden;
    private bool _willShow;
    private bool _isShowing;
    private bool _needToShow;

    private NativeAdThumbnailView _nativeAdThumbnail;
    private NativeAdService _nativeAdService;
    private RemoteConfigService _remoteConfigService;

    public void Awake()
    {
        // Unity runs Awake before OnEnable on the same object, so these references are in place
        // when OnEnable first uses them.
        _nativeAdThumbnail = nextGameAdView.GetComponent<NativeAdThumbnailView>();
        _nativeAdService = NativeAdService.Instance;
        _remoteConfigService = RemoteConfigService.Instance;
    }

    public void Start()
    {
        // The lifecycle events of both CTA panels drive the same handlers, so the flags follow
        // whichever panel is active; the ad view's own show and hide don't touch them.
        _uiItem = closeCollider.GetComponent<tk2dUIItem>();
        nextGameCTAView.WillShow += this.CTAWillShow;
        challengeGameCTAView.WillShow += this.CTAWillShow;
        nextGameCTAView.DidShow += this.CTADidShow;
        challengeGameCTAView.DidShow += this.CTADidShow;
        nextGameCTAView.WillHide += this.CTAWillHide;
        challengeGameCTAView.WillHide += this.CTAWillHide;
        nextGameCTAView.DidHide += this.CTADidHide;
        challengeGameCTAView.DidHide += this.CTADidHide;
        revealCTAView.DidTap += this.RevealCTAView;
        nextGameCTAView.closeButton.OnTap += CloseButtonTapped;
        challengeGameCTAView.closeButton.OnTap += CloseButtonTapped;
        _uiItem.OnClick += this.CloseCollider;
    }

    public void OnEnable()
    {
        // Clear out the cached data so we don't flash old images
        _nativeAdThumbnail.Display(NativeAdDisplayMode.Loading);
        // The handlers are attached before the request, so a result reported straight away is
        // still caught.
        _nativeAdService.Reset();
        _nativeAdService.AdLoadingSuccessful += this.NativeAdsDidLoad;
        _nativeAdService.AdLoadingFailed += this.NativeAdsDidFail;
        // Disabled ads are handled like a failed load and show the house ad.
        _nativeAdService.AdLoadingDisabled += this.NativeAdsDidFail;
        _nativeAdService.RequestAdsCache(AdLocation.NextGame);
    }

    public void OnDisable()
    {
        // Detaches the same three handlers that OnEnable attaches, so an enable and disable cycle
        // never leaves duplicate subscriptions.
        _nativeAdService.AdLoadingSuccessful -= this.NativeAdsDidLoad;
        _nativeAdService.AdLoadingFailed -= this.NativeAdsDidFail;
        _nativeAdService.AdLoadingDisabled -= this.NativeAdsDidFail;
    }

    /// <summary>
    /// isNew is ignored; every successful load replaces the thumbnail's resources and switches it
    /// to native display.
    /// </summary>
    private void NativeAdsDidLoad(NativeAdResources nativeAdResources, bool isNew)
    {
        _nativeAdThumbnail.SetNativeAdResource(nativeAdResources);
        _nativeAdThumbnail.Display(NativeAdDisplayMode.NativeAd);
    }

    private void NativeAdsDidFail()
    {
        _nativeAdThumbnail.Display(NativeAdDisplayMode.HouseAd);
    }

    /// <summary>
    /// Example: the next-game panel is up and Show(ChallengeGame, m) arrives; the request is stored
    /// and everything hides, then CTADidHide finds _needToShow, and because _isShowing is now false
    /// the nested Show opens the challenge panel directly.
    /// </summary>
    public void Show(CTAView ctaView, MultiplayerMatch match = null)
    {
        if (_keepHidden) {
            return;
        }

        if (_isShowing) {
            _needToShow = true;
            _needToShowCTAView = ctaView;
            _needToShowMatch = match;

            // DontKeepHidden is used here so that the replay in CTADidHide is not blocked.
            HideAll(CTAViewManager.Animated, CTAViewManager.DontKeepHidden);
        } else {
            _currentCTAView = ctaView;
            _currentMatch = match;

            if (ctaView == CTAView.NextGame) {
                nextGameCTAView.Show(match);
                // The ad panel and an impression are added only while native ads are enabled, and
                // an impression is sent on every such show.
                if (AdsManager.Instance.AreNativeAdsEnabled) {
                    nextGameAdView.Show();
                    _nativeAdService.SendAdImpression();
                }
            } else if (ctaView == CTAView.ChallengeGame) {
                challengeGameCTAView.Show(match);
                if (AdsManager.Instance.AreNativeAdsEnabled) {
                    nextGameAdView.Show();
                    _nativeAdService.SendAdImpression();
                }
            }
        }
    }

    public void HideAll(bool animated, bool keepHidden)
    {
        // The flag is set before the Hide calls, so the WillHide and DidHide handlers read the new
        // value even if they are raised during those calls.
        _keepHidden = keepHidden;

        nextGameCTAView.Hide(animated);
        nextGameAdView.Hide(animated);
        challengeGameCTAView.Hide(animated);
    }

    private void CTAWillShow()
    {
        _isShowing = true;
        _willShow = true;
        // The collider is active only while a panel is up, so a tap outside it closes the panels.
        closeCollider.SetActive(true);
    }

    private void CTADidShow()
    {
        // After each WillShow, only the first DidShow resizes the hand.
        if (!_willShow) {
            return;
        }

        _willShow = false;
        playerHand.ResizeForCTARevealButton(false);
    }

    private void CTAWillHide()
    {
        closeCollider.SetActive(false);
        // When the panels are closed for good, the hand is sized for the reveal button that
        // appears once the hide finishes.
        if (_keepHidden) {
            playerHand.ResizeForCTARevealButton(true);
        }
    }

    private void CTADidHide()
    {
        // Cleared before any replay, so the nested Show opens the panel instead of queuing the
        // request again.
        _isShowing = false;

        //what to do when complete
        if (_keepHidden) {
            // In this branch a queued request is left as it is and the reveal control animates in.
            revealCTAView.AnimateIn();
        } else {
            if (_needToShow) {
                _needToShow = false;
                Show(_needToShowCTAView, _needToShowMatch);

                // Show with _isShowing false does not touch the pending fields, so clearing them
                // after the call is safe.
                _needToShowCTAView = CTAView.None;
                _needToShowMatch = null;
            }

            playerHand.ResizeForCTARevealButton(false);
        }
    }

    private void CloseButtonTapped(Button button)
    {
        // The close button takes the same path as a tap on the collider.
        CloseCollider();
    }

    private void CloseCollider()
    {
        // Closes with animation and keeps the panels hidden until the reveal control is tapped; a
        // disabled manager ignores the tap.
        if (this.enabled) {
            HideAll(CTAViewManager.Animated, CTAViewManager.KeepHidden);
        }
    }

    private void RevealCTAView()
    {
        // Cleared first, or Show would return at once.
        _keepHidden = false;
        Show(_currentCTAView, _currentMatch);
    }
}
