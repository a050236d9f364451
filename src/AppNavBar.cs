/*
 * Specializes the shared nav bar for the app: it hides the Facebook friends toggle after base
 * setup, binds the left button to back or the burger menu by mode, and switches between two logo
 * sprites. Both left actions forward to the RootView singleton.
 */
using UnityEngine;

public class AppNavBar : NavBar 
{
    public enum LogoMode
    {
        Melvenex,
        Domino,
        None
    }

    public Toggle facebookFriendsToggle;
    public Toggle previousOpponentsToggle;

    public tk2dBaseSprite DominoLogoSprite;
    public tk2dBaseSprite MelvenexLogoSprite;

    private ButtonNameChange previousOpponentsLeftToggleName;

    /// <summary>
    /// Looks up the ButtonNameChange on the first set and caches it, so previousOpponentsToggle
    /// must be assigned by then.
    /// </summary>
    public string PreviousOpponnentsToggleName {
        set {
            if (previousOpponentsLeftToggleName == null)
                previousOpponentsLeftToggleName = previousOpponentsToggle.GetComponent<ButtonNameChange>();
            previousOpponentsLeftToggleName.Name = value;
        }
    }

    public override void Start() {
        base.Start();
        facebookFriendsToggle.CachedGameObject.SetActive(false);
    }

    protected override void OnLeftButtonModeChanged(NavBar.LeftButtonModeType mode) {
        // Any other mode leaves the current left action unchanged.
        if (mode == NavBar.LeftButtonModeType.Back)
            SetLeftButtonAction(Back);
        else if (mode == NavBar.LeftButtonModeType.Burger)
            SetLeftButtonAction(ToggleBurgerMenu);
    }
        
    public void SetLogoMode(AppNavBar.LogoMode mode)
    {
        // Each sprite shows only for its own mode, so None hides both.
        MelvenexLogoSprite.gameObject.SetActive(mode == LogoMode.Melvenex);
        DominoLogoSprite.gameObject.SetActive(mode == LogoMode.Domino);
    }
    
    public void ToggleBurgerMenu()
    {
        RootView.Instance.ToggleBurgerMenu();
    }
    
    public void Back()
    {
        RootView.Instance.AppNavController.Back();
    }
}
