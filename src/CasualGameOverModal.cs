/*
 * Game-over modal for casual matches that adds rematch and share buttons to the base multiplayer
 * modal. Each button handler raises a matching public event for outside listeners. The four
 * rematch handlers pass through a one-click gate: the first tap hides both rematch groups and goes
 * through, and later taps are swallowed until a one-second timer reopens the gate. Layout, through
 * the base LayoutForDidComplete, picks the background height, the rematch row position and which
 * buttons are visible from the muted, rematched and completed state. Setting the muted or
 * rematched state runs Layout again, and on the web platform the web share button replaces the
 * normal one and the Twitter button is left out.
 */
using System;

using UnityEngine;

[RequireComponent(typeof(ViewFrame))]
public class CasualGameOverModal : MultiplayerGameOverModal
{
    public event Action DidClickCreateRematch;
    public event Action DidClickDontCreateRematch;
    public event Action DidClickAcceptRematch;
    public event Action DidClickDeclineRematch;
    public event Action DidClickFacebookShare;
    public event Action DidClickTwitterShare;

    /// <summary>
    /// Write-only; it lays the modal out again at once, so the create and rematched groups swap
    /// immediately.
    /// </summary>
    public bool HasBeenRematched
    {
        set
        {
            _hasBeenRematched = value;
            Layout();
        }
    }

    public GameObject createRematchGameObject;
    public GameObject rematchedGameObject;
    private AnimateRematchButtons _createRematchAnimate;
    private AnimateRematchButtons _rematchedAnimate;

    public Button createRematchButton;
    public Button dontCreateRematchButton;
    public Button acceptRematchButton;
    public Button declineRematchButton;
    public Button facebookButton;
    public Button facebookWebButton;
    public Button twitterButton;    

    public tk2dSlicedSprite background;
    
    /// <summary>
    /// _didClickButton is set by the first rematch tap and cleared on enable or when the block
    /// timer ends; _isBlockingButtons is true while that timer runs.
    /// </summary>
    private bool _isMuted = false;
    private bool _didClickButton = false;
    private bool _hasBeenRematched = false;
    private bool _isBlockingButtons = false;

    private Button FacebookButton
    {
        // Start and OnDestroy both resolve the button through this property, so they attach to and
        // detach from the same button as long as Global.Platform stays the same.
        get { return (Global.Platform == Platform.Web) ? facebookWebButton : facebookButton; }
    }

    private Button TwitterButton
    {
        // Null on the web platform, and every use checks for that.
        get { return (Global.Platform == Platform.Web) ? null : twitterButton; }
    }

    public void Start()
    {
        createRematchButton.OnTap += HandleCreateRematch;
        dontCreateRematchButton.OnTap += HandleDontCreateRematch;
        acceptRematchButton.OnTap += HandleAcceptRematch;
        declineRematchButton.OnTap += HandleDeclineRematch;
        FacebookButton.OnTap += HandleFacebookShare;
        if (TwitterButton != null) {
            TwitterButton.OnTap += HandleTwitterShare;
        }

        // HideRematchButtons drives these two animators when the gate first opens.
        _createRematchAnimate = createRematchGameObject.GetComponent<AnimateRematchButtons>();
        _rematchedAnimate = rematchedGameObject.GetComponent<AnimateRematchButtons>();
    }

    public void OnDestroy()
    {
        createRematchButton.OnTap -= HandleCreateRematch;
        dontCreateRematchButton.OnTap -= HandleDontCreateRematch;
        acceptRematchButton.OnTap -= HandleAcceptRematch;
        declineRematchButton.OnTap -= HandleDeclineRematch;
        FacebookButton.OnTap -= HandleFacebookShare;
        if (TwitterButton != null) {
            TwitterButton.OnTap -= HandleTwitterShare;
        }
    }

    public void OnEnable()
    {
        // The gate opens again each time the modal is enabled.
        _didClickButton = false;
    }

    public override void OnDisable()
    {
        base.OnDisable();

        // Reset through the property, so Layout runs again as well.
        HasBeenRematched = false;
    }

    public void HandleCreateRematch(Button button)
    {
        // Each rematch handler raises its event only when the gate lets the tap through.
        if (BlockRematchButtons()) {
            return;
        }

        if (DidClickCreateRematch != null) {
            DidClickCreateRematch();
        }
    }

    public void HandleDontCreateRematch(Button button)
    {
        if (BlockRematchButtons()) {
            return;
        }

        if (DidClickDontCreateRematch != null) {
            DidClickDontCreateRematch();
        }
    }

    public void HandleAcceptRematch(Button button)
    {
        if (BlockRematchButtons()) {
            return;
        }

        if (DidClickAcceptRematch != null) {
            DidClickAcceptRematch();
        }
    }

    public void HandleDeclineRematch(Button button)
    {
        if (BlockRematchButtons()) {
            return;
        }

        if (DidClickDeclineRematch != null) {
            DidClickDeclineRematch();
        }
    }

    /// <summary>
    /// Example: the first tap finds the flag false, sets it, hides both groups and returns false,
    /// so the event fires. A second tap finds it true, starts the one-second block and returns
    /// true, so it is ignored. After that second, both flags are clear and the next tap passes
    /// again.
    /// </summary>
    private bool BlockRematchButtons()
    {
        if (_didClickButton) {
            BlockButtons();
            return true;
        } else {
            _didClickButton = true;
            HideRematchButtons();
            return false;
        }
    }

    public void HandleFacebookShare(Button button)
    {
        if (DidClickFacebookShare != null) {
            DidClickFacebookShare();
        }
    }

    public void HandleTwitterShare(Button button)
    {
        if (DidClickTwitterShare != null) {
            DidClickTwitterShare();
        }
    }

    public override void SetMuted(bool isMuted)
    {
        _isMuted = isMuted;
        Layout();
    }

    protected override void LayoutForDidComplete(bool didComplete)
    {
        // The base layout runs first, then the muted or non-muted sizing and visibility applied
        // here.
        base.LayoutForDidComplete(didComplete);

        if (_isMuted) {
            LayoutBGSizeForMuted();
            ToggleButtonsForMuted();
        } else {
            LayoutBGAndRematchButtonsForNonMuted(didComplete);
            ToggleButtonsForNonMuted(didComplete);
        }
    }

    private void ToggleButtonsForMuted()
    {
        // While muted, the rematch groups and the share buttons are all hidden.
        createRematchGameObject.SetActive(false);
        rematchedGameObject.SetActive(false);
        FacebookButton.CachedGameObject.SetActive(false);
        if (TwitterButton != null) {
            TwitterButton.CachedGameObject.SetActive(false);
        }
    }

    private void ToggleButtonsForNonMuted(bool didComplete)
    {
        // The share buttons appear only for a completed game.
        FacebookButton.CachedGameObject.SetActive(didComplete);
        if (TwitterButton != null) {
            TwitterButton.CachedGameObject.SetActive(didComplete);
        }

        // Exactly one of the two rematch groups is active, chosen by the rematched state.
        createRematchGameObject.SetActive(!_hasBeenRematched);
        rematchedGameObject.SetActive(_hasBeenRematched);
    }

    private void LayoutBGSizeForMuted()
    {
        background.dimensions = new Vector2(background.dimensions.x, 160.0f);
    }

    private void LayoutBGAndRematchButtonsForNonMuted(bool didComplete)
    {
        // The rematch row is placed by the share button's world y. Example: if that y is 100, a
        // completed game puts the row at 44 on a 326-high background, and an incomplete one puts
        // it at 105 on a 266-high background.
        float socialPosY = FacebookButton.CachedTransform.position.y;

        if (didComplete) {
            background.dimensions = new Vector2(background.dimensions.x, 326.0f);
            LayoutRematchButtons(socialPosY - 56.0f);
        } else {
            background.dimensions = new Vector2(background.dimensions.x, 266.0f);
            LayoutRematchButtons(socialPosY + 5.0f);
        }
    }

    private void LayoutRematchButtons(float startingYPos)
    {
        SetYPosition(createRematchGameObject, startingYPos);
        SetYPosition(rematchedGameObject, startingYPos);
    }

    private void SetYPosition(GameObject gameObject, float newYPos)
    {
        // Uses the world position and replaces only y, keeping x and z.
        Vector3 pos = gameObject.transform.position;
        pos.y = newYPos;
        gameObject.transform.position = pos;
    }

    private void HideRematchButtons()
    {
        _createRematchAnimate.Hide();
        _rematchedAnimate.Hide();
    }

    private void BlockButtons()
    {
        // Only one timer runs at a time; repeat taps made while it runs start no more.
        if (_didClickButton && !_isBlockingButtons) {
            _isBlockingButtons = true;

            DelayedLambda(1.0f, () => {
                _isBlockingButtons = false;
                _didClickButton = false;
            });
        }
    }
}
