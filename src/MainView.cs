/*
 * Closes the burger and game menus through the RootView singleton whenever the tk2d UI item on
 * this object receives an up event.
 */
using UnityEngine;

public class MainView : BehaviourBase
{
    public void Awake()
    {
        _uiItem = GetComponent<tk2dUIItem>();
    }

    public void Start()
    {
        _uiItem.OnUp += OnUp;
    }

    #region Public properties

    public HouseBannerAdView houseBannerAd;
    public HouseInterstitialAdView houseInterstitialAd;
    public HouseVideoAdView houseVideoAdView;

    #endregion

    #region Public methods

    public void OnUp()
    {
        RootView.Instance.HideBurgerMenu();
        RootView.Instance.HideGameMenu();
    }

    #endregion

    #region Private properties

    private tk2dUIItem _uiItem;

    #endregion
}
