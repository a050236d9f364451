/*
 * Shows one ad slot in one of four modes (empty, loading, house ad or native ad), keeping a normal
 * and a pressed set of controls in step. Display records the mode and hands off to a Show method.
 * Each Show method first calls SetEmpty, which destroys any ad sprites and resets CellHeight.
 * Subclasses fill in SetAdImage, UpdateNativeAd and UpdateHouseAd, and LayoutUpdated re-runs those
 * update hooks when the sizer sprite's Autolayout reports a change. HandleOnPressed runs the
 * action the last Show picked: opening the ad's URL or prompting the ad-free purchase.
 */
using System;
using System.Globalization;
using UnityEngine;

public class NativeAdViewBase : MonoBehaviour
{
    [SerializeField]
    private GameObject _loadingLabel;
    [SerializeField]
    private tk2dBaseSprite _sizerSpriteNative;
    [SerializeField]
    private NativeAdSection _normalControls;
    [SerializeField]
    private NativeAdSection _pressedControls;
    private Button _button;
    private Autolayout _autolayout;
    private Ads.NativeAds.NativeAdResources _nativeAdResource;
    private string _actionUrl;
    /// <summary>
    /// Null whenever the view is empty, because SetEmpty clears it on every mode change; subclasses
    /// set it through the protected setter.
    /// </summary>
    private float? _cellHeight;
    /// <summary>
    /// Remembered so LayoutUpdated knows which update hook to re-run.
    /// </summary>
    private NativeAdDisplayMode _currentMode;
    /// <summary>
    /// Set only by ShowNativeAd and ShowHouseAd; while it is null, HandleOnPressed does nothing.
    /// </summary>
    private Action OnPressed;

    protected ViewFrame _viewFrame;
    protected BoxCollider2D _boxCollider2d;

    public float? CellHeight
    {
        get
        {
            return _cellHeight;
        }
        protected set
        {
            _cellHeight = value;
        }
    }

    protected tk2dBaseSprite NativeSizerSprite
    {
        get
        {
            return _sizerSpriteNative;
        }
    }

    protected string ActionUrl
    {
        get
        {
            return _actionUrl;
        }
    }

    protected Ads.NativeAds.NativeAdResources NativeAdResource
    {
        get
        {
            return _nativeAdResource;
        }
    }

    protected NativeAdSection NormalControls
    {
        get
        {
            return _normalControls;
        }
    }

    protected NativeAdSection PressedControls
    {
        get
        {
            return _pressedControls;
        }
    }

    /// <summary>
    /// Needs every serialized field assigned, since Display(Empty) touches the loading label and
    /// both sections before the Autolayout is looked up; the event is joined only when the sizer
    /// sprite carries an Autolayout.
    /// </summary>
    public void Awake()
    {
        _boxCollider2d = GetComponent<BoxCollider2D>();
        _viewFrame = GetComponent<ViewFrame>();
        Display(NativeAdDisplayMode.Empty);
        _autolayout = _sizerSpriteNative.GetComponent<Autolayout>();
        if (_autolayout != null)
        {
            _autolayout.LayoutUpdated += LayoutUpdated;
        }
    }

    /// <summary>
    /// Clears both sections, which destroys any ad sprites, and leaves the Autolayout event joined
    /// in Awake.
    /// </summary>
    public void OnDestroy()
    {
        SetEmpty();
        _button = GetComponent<Button>();
        if (_autolayout != null)
        {
            _autolayout.LayoutUpdated -= LayoutUpdated;
        }
    }

    /// <summary>
    /// Only stores the resource; it takes effect on the next Display(NativeAd), so call this first.
    /// </summary>
    public void SetNativeAdResource(Ads.NativeAds.NativeAdResources nativeAdResource)
    {
        _nativeAdResource = nativeAdResource;
    }

    public void Display(NativeAdDisplayMode state)
    {
        _currentMode = state;
        switch (_currentMode)
        {
            case NativeAdDisplayMode.Empty:
                SetEmpty();
                break;
            case NativeAdDisplayMode.Loading:
                ShowLoading();
                break;
            case NativeAdDisplayMode.HouseAd:
                ShowHouseAd();
                break;
            case NativeAdDisplayMode.NativeAd:
                ShowNativeAd();
                break;
            default:
                break;
        }
    }

    private void SetEmpty()
    {
        _loadingLabel.gameObject.SetActive(false);
        DestroyNativeAdSprite(_normalControls.NativeAdSprite);
        DestroyNativeAdSprite(_pressedControls.NativeAdSprite);
        CellHeight = null;
        _normalControls.SetEmpty();
        _pressedControls.SetEmpty();
    }

    /// <summary>
    /// A null sprite is skipped; otherwise the sprite's collection object is destroyed along with
    /// the sprite's own object.
    /// </summary>
    private void DestroyNativeAdSprite(tk2dSprite nativeAdSprite)
    {
        if (nativeAdSprite != null)
        {
            if (nativeAdSprite.Collection != null)
            {
                Destroy(nativeAdSprite.Collection.gameObject);
            }
            Destroy(nativeAdSprite.gameObject);
        }
    }

    private void ShowLoading()
    {
        SetEmpty();
        _loadingLabel.gameObject.SetActive(true);
    }

    /// <summary>
    /// With no resource set, the view stays empty even though the mode is NativeAd. Text and
    /// ratings go to both sections so the pressed look matches the normal one, and the subclass
    /// hooks run only after the labels and image are set.
    /// </summary>
    private void ShowNativeAd()
    {
        SetEmpty();
        if (_nativeAdResource != null)
        {
            _actionUrl = _nativeAdResource.ActionUrl;

            _normalControls.Parent.gameObject.SetActive(true);
            _normalControls.ParentNativeAd.gameObject.SetActive(true);
            _pressedControls.ParentNativeAd.gameObject.SetActive(true);

            _normalControls.HeadlineLabel.text = _nativeAdResource.HeadlineText;
            _pressedControls.HeadlineLabel.text = _nativeAdResource.HeadlineText;
            _normalControls.ActionLabel.text = _nativeAdResource.CallToActionText;
            _pressedControls.ActionLabel.text = _nativeAdResource.CallToActionText;

            RenderRating(_nativeAdResource.Rating, _normalControls.RatingStars);
            RenderRating(_nativeAdResource.Rating, _pressedControls.RatingStars);
            SetAdImage();

            UpdateNativeAd(_normalControls);
            UpdateNativeAd(_pressedControls);
            OnPressed = ExecuteUrlAction;
        }
    }

    private void ShowHouseAd()
    {
        SetEmpty();
        _normalControls.ParentHouseAd.gameObject.SetActive(true);
        _pressedControls.ParentHouseAd.gameObject.SetActive(true);

        UpdateHouseAd(_normalControls);
        UpdateHouseAd(_pressedControls);
        OnPressed = RequestPaidVersion;
    }

    /// <summary>
    /// Runs whichever action the most recent ShowNativeAd or ShowHouseAd chose.
    /// </summary>
    public void HandleOnPressed()
    {
        if (OnPressed != null)
        {
            OnPressed();
        }
    }

    /// <summary>
    /// Autolayout callback; the empty and loading modes have nothing to lay out again.
    /// </summary>
    private void LayoutUpdated()
    {
        if (_currentMode == NativeAdDisplayMode.NativeAd)
        {
            UpdateNativeAd(_normalControls);
            UpdateNativeAd(_pressedControls);
        }
        else if (_currentMode == NativeAdDisplayMode.HouseAd)
        {
            UpdateHouseAd(_normalControls);
            UpdateHouseAd(_pressedControls);
        }
    }

    protected virtual void SetAdImage()
    { }

    protected virtual void UpdateNativeAd(NativeAdSection section)
    { }

    protected virtual void UpdateHouseAd(NativeAdSection section)
    {}

    /// <summary>
    /// Parses the rating with the invariant culture; a null or unparsable value leaves it at 0, so
    /// every star shows empty. Expects at least five sprites and fills each star from its share of
    /// the rating: for 3.6, star 4 is empty, star 3 has a remainder of 0.6 and uses star-fill-02,
    /// and stars 0 to 2 are full. A remainder above zero but under 0.2 matches no branch and leaves
    /// that star's sprite unchanged.
    /// </summary>
    private void RenderRating(string value, tk2dSprite[] ratingSprites)
    {
        var rating = 0.0;
        double.TryParse(value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out rating);

        for (var i = 4; i >= 0; i--)
        {
            var star = ratingSprites[i];
            if (rating > i)
            {
                var diff = rating - i;
                if (diff >= 1.0)
                {
                    star.SetSprite("star-fill-04");
                }
                else if (diff >= 0.7)
                {
                    star.SetSprite("star-fill-03");
                }
                else if (diff >= 0.5)
                {
                    star.SetSprite("star-fill-02");
                }
                else if (diff >= 0.2)
                {
                    star.SetSprite("star-fill-01");
                }
            }
            else
            {
                star.SetSprite("star-empty");
            }
        }
    }

    /// <summary>
    /// Does nothing when the resource supplied no URL.
    /// </summary>
    private void ExecuteUrlAction()
    {
        if (!string.IsNullOrEmpty(_actionUrl))
        {
            CalloutAction.DoAction(CalloutAction.Action.OpenURLInApp, _actionUrl);
        }
    }

    /// <summary>
    /// Logs the house-ad tap to analytics before opening the ad-free purchase or restore prompt.
    /// </summary>
    private void RequestPaidVersion()
    {
        AnalyticsManager.Instance.TrackEvent(AnalyticsKey.AdAction, AnalyticsKey.AdFormat, AnalyticsKey.AdFormatBanner, AnalyticsKey.AdProvider, "housead");
        AdFreeIAPManager.Instance.PromptForPurchaseOrRestoreAdFree();
    }
}
