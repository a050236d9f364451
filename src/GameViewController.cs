/*
 * Used while a game is on screen. It hides the chat button and banner ads on appear, turns banners
 * back on after disappearing, and sets Back and Chat nav modes.
 */
using UnityEngine;

public class GameViewController : ViewController {
    // -------------------
    // View Management
    // -------------------

    public override void ViewWillAppear() {
        base.ViewWillAppear();
        NavBar.RightChatButton.CachedGameObject.SetActive(false);

        AdsManager.Instance.SetShowBannerAd(false);
    }

    public override void ViewDidDisappear() {
        base.ViewDidDisappear();
        AdsManager.Instance.SetShowBannerAd(true);
    }
    
    public override void SetNavBarButtons() {
        base.SetNavBarButtons();
        NavBar.LeftButtonMode = NavBar.LeftButtonModeType.Back;
        NavBar.RightContextButtonMode = NavBar.RightButtonModeType.Chat;
    }
}
