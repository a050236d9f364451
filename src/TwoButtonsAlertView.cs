using UnityEngine;
using System.Linq;

public class TwoButtonsAlertView : AlertView
{
  [Header("Second Button")]
  [SerializeField]
  protected GameObject _secondButtonGO;
  [SerializeField]
  protected StandardButton _secondButton;
  [SerializeField]
  protected BoxCollider2D _secondButtonCollider;

  protected override void SetButtonText(string[] buttonTexts)
  {
    base.SetButtonText(buttonTexts);

    // With fewer than two texts the second button is left blank instead of keeping earlier text.
    if (buttonTexts.Any() && buttonTexts.Length > 1)
    {
      _secondButton.Text = buttonTexts[1];
    }
    else
    {
      _secondButton.Text = string.Empty;
    }
  }

  protected override void InitButtons()
  {
    base.InitButtons();

    _secondButton.OnTap += OnSecondButtonPressed;
  }

  protected override void ChangeAlpha()
  {
    base.ChangeAlpha();

    // Adds the second button to the fade applied by the base view.
    _secondButton.Alpha = _alpha;
  }

  protected override void EnableButtonCollider()
  {
    base.EnableButtonCollider();

    // Re-armed on enable together with the first button's collider.
    _secondButtonCollider.enabled = true;
  }

  private void OnSecondButtonPressed(Button button)
  {
    if (OnButtonPress != null)
    {
      OnButtonPress(1);  // Button "1" is the second button.
    }

    _secondButtonCollider.enabled = false;  // Disables collider so occurrence only happens on it being pressed, rather than when mouse is let go anywhere after the alert is up.
  }
}
