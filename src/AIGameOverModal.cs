/*
 * Game-over modal for an AI match that adds a rematch button, social share buttons and a share
 * prompt to the base modal. Each button tap is forwarded to a parameterless event that listeners
 * subscribe to, and both Facebook buttons raise the same share event. During Layout the base
 * layout runs first. The Web platform then shows only the web Facebook button, other platforms
 * show the native Facebook and Twitter buttons, and the prompt text depends on whether the player
 * won.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(ViewFrame))]
public class AIGameOverModal : GameOverModal
{
    public Button rematchButton;
    public Button facebookButton;
    public Button facebookWebButton;
    public Button twitterButton;
    public Label shareMessageText;

    private const string YouWinShareMessageText = "Rub it in! Tell your friends!";
    private const string YouLoseShareMessageText = "Share your shame!";

    public event Action DidClickRematch;
    public event Action DidClickFacebookShare;
    public event Action DidClickTwitterShare;

    public void Start()
    {
        // Each handler attached here is detached in OnDestroy with the same button and handler
        // pair, so taps stop reaching this modal once it is destroyed.
        rematchButton.OnTap += HandleRematch;
        facebookButton.OnTap += HandleFacebookShare;
        facebookWebButton.OnTap += HandleFacebookShare;
        twitterButton.OnTap += HandleTwitterShare;
    }

    public void OnDestroy ()
    {
        rematchButton.OnTap -= HandleRematch;
        facebookButton.OnTap -= HandleFacebookShare;
        facebookWebButton.OnTap -= HandleFacebookShare;
        twitterButton.OnTap -= HandleTwitterShare;
    }

    public void HandleRematch(Button button)
    {
        // Raising the event is skipped when nobody has subscribed, because invoking a null event
        // throws.
        if (DidClickRematch != null)
        {
            DidClickRematch();
        }
    }

    public void HandleFacebookShare(Button button)
    {
        if (DidClickFacebookShare != null)
        {
            DidClickFacebookShare();
        }
    }

    public void HandleTwitterShare(Button button)
    {
        if (DidClickTwitterShare != null)
        {
            DidClickTwitterShare();
        }
    }

    protected override void Layout()
    {
        base.Layout();

        SetSocialButtons();
        SetResultText();
        SetShareMessageText();
    }

    private void SetSocialButtons()
    {
        var gotoWebSite = Global.Platform == Platform.Web;
        twitterButton.gameObject.SetActive(!gotoWebSite);
        facebookButton.gameObject.SetActive(!gotoWebSite);
        facebookWebButton.gameObject.SetActive(gotoWebSite);
    }

    private void SetShareMessageText()
    {
        shareMessageText.text = _playerWon ? YouWinShareMessageText : YouLoseShareMessageText;
    }
}
