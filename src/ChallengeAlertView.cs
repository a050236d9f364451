using UnityEngine;
using System.Linq;

public class ChallengeAlertView : TwoButtonsAlertView
{
  [Header("Third Button")]
  [SerializeField]
  protected GameObject _muteButtonGO;
  [SerializeField]
  protected StandardButton _muteButton;
  [SerializeField]
  protected BoxCollider2D _muteButtonCollider;

  protected override void SetButtonText(string[] buttonTexts)
  {
    base.SetButtonText(buttonTexts);

    // A third text is needed for the mute button; otherwise it is left blank.
    if (buttonTexts.Any() && buttonTexts.Length > 2)
    {
      _muteButton.Text = buttonTexts[2];
    }
    else
    {
      _muteButton.Text = string.Empty;
    }
  }

  protected override void InitButtons()
  {
    base.InitButtons();

    _muteButton.OnTap += OnMuteButtonPressed;
  }

  protected override void ChangeAlpha()
  {
    base.ChangeAlpha();

    // Subclasses extend the fade so every button follows the alert's alpha.
    _muteButton.Alpha = _alpha;
  }

  protected override void EnableButtonCollider()
  {
    base.EnableButtonCollider();

    // The mute collider is re-enabled with the others each time the view is turned on.
    _muteButtonCollider.enabled = true;
  }

  private void OnMuteButtonPressed(Button button)
  {
    if (OnButtonPress != null)
    {
      OnButtonPress(2);  // Button "2" is the mute button.
    }

    _muteButtonCollider.enabled = false;  // Disables collider so occurrence only happens on it being pressed, rather than when mouse is let go anywhere after the alert is up.
  }
}
