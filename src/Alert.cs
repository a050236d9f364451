/*
 * Shows one alert at a time through the static Instance, using the one-, two- or three-button
 * AlertView picked by the Show overload. ShowAlert activates the collider blocker, squelches the
 * Successometer, fills the view and tweens Alpha and Scale in. HideAlert tweens them out and
 * resets state only when the tween completes. Each view reports presses by index (0, 1 or 2) to
 * ButtonPressed, which hides the alert unless doNotHide was passed and then calls the caller's
 * callback.
 */
using UnityEngine;

public class Alert : MonoBehaviour
{
  public delegate void OnPress(int buttonIndex);

  /// <summary>
  /// Button indices as OnPress gets them.
  /// </summary>
  public enum Button
  {
    One,
    Two
  }

  /// <summary>
  /// Set in Awake by the last Alert to wake; Instance returns null before any Awake has run.
  /// </summary>
  private static Alert _instance;

  [Header("Alert Views")]
  [SerializeField]
  private AlertView _oneButtonAlert;
  [SerializeField]
  private AlertView _twoButtonAlert;
  [SerializeField]
  private AlertView _challengeAlert;

  [Header("Other")]
  [SerializeField]
  private GameObject _colliderBlocker;
  [SerializeField]
  private float _transitionTime = 0.15f;
  [SerializeField]
  private AlphaGroup _overlaySprite;

  /// <summary>
  /// Read on each button press: when true the alert stays up and keeps its callback, so repeated
  /// presses call it again.
  /// </summary>
  private bool _doNotHide;
  private Alert.OnPress _onPress;

  /// <summary>
  /// The view chosen by the Show overload; Alpha and Scale reach a view only while this is set, and
  /// HideAlert clears it after the fade-out.
  /// </summary>
  private AlertView _currentAlertView;

  /// <summary>
  /// Becomes true when an alert starts showing and false only when the hide tween completes, so a
  /// Show during the fade-out returns early.
  /// </summary>
  private bool _isVisible;
  private float _alpha;
  private float _scale = 1f;

  public static Alert Instance
  {
    get
    {
      return _instance;
    }
  }

  public bool IsVisible
  {
    get
    {
      return _isVisible;
    }
  }

  public float Alpha
  {
    get
    {
      return _alpha;
    }

    set
    {
      _alpha = value;
      // The overlay and the view share one tweened value, so they fade together.
      _overlaySprite.Alpha = value;
      if (_currentAlertView != null)
      {
        _currentAlertView.Alpha = value;
      }
    }
  }

  public float Scale
  {
    get
    {
      return _scale;
    }

    set
    {
      _scale = value;
      if (_currentAlertView != null)
      {
        _currentAlertView.Scale = value;
      }
    }
  }

  protected void Awake()
  {
    _instance = this;
  }

  protected void Start()
  {
    // Hides all three views before any Show, so only the view picked by a Show overload is ever
    // made active.
    ResetToDefault();
    _colliderBlocker.SetActive(false);
    InitButtons();
  }

  /*
   * Show
   */
  public void Show(string header, string body, Alert.OnPress onPress, bool doNotHide = false)
  {
    // An empty button text makes AlertView fall back to its default text.
    Show(header, body, string.Empty, onPress, doNotHide);
  }

  public void Show(string header, string body, string buttonText, Alert.OnPress onPress, bool doNotHide = false)
  {
    _currentAlertView = _oneButtonAlert;

    string[] buttonTexts = new string[] { buttonText };
    AlertViewData data = GetAlertData(header, body, buttonTexts);

    ShowAlert(data, onPress, doNotHide);
  }

  public void Show(string header, string body, string firstButtonText, string secondButtonText, Alert.OnPress onPress, bool doNotHide = false)
  {
    _currentAlertView = _twoButtonAlert;

    string[] buttonTexts = new string[] { firstButtonText, secondButtonText };
    AlertViewData data = GetAlertData(header, body, buttonTexts);

    ShowAlert(data, onPress, doNotHide);
  }

  public void Show(string header, string body, string firstButtonText, string secondButtonText, string thirdButtonText, Alert.OnPress onPress, bool doNotHide = false)
  {
    _currentAlertView = _challengeAlert;

    string[] buttonTexts = new string[] { firstButtonText, secondButtonText, thirdButtonText };
    AlertViewData data = GetAlertData(header, body, buttonTexts);

    ShowAlert(data, onPress, doNotHide);
  }

  public void Hide()
  {
    HideAlert();
  }

  private void InitButtons()
  {
    _oneButtonAlert.OnButtonPress += ButtonPressed;
    _twoButtonAlert.OnButtonPress += ButtonPressed;
    _challengeAlert.OnButtonPress += ButtonPressed;
  }

  private void ShowAlert(AlertViewData alertData, Alert.OnPress onPress, bool doNotHide = false)
  {
    // A Show while an alert is up or still fading out is dropped, and the earlier callback is
    // kept.
    if (_isVisible) return;

    // _doNotHide is set for each alert, so only an alert that asks not to hide keeps its
    // callback on a press.
    _doNotHide = doNotHide;
    
    _onPress = onPress;
    
    Successometer.Instance.Squelch(true);
    _colliderBlocker.SetActive(true);

    _currentAlertView.SetActive(true);
    _currentAlertView.GenerateAlert(alertData);

    // Starting values for the tween: transparent and 1.3 times size, eased to 1 with BackOut. The
    // tween finds Alpha and Scale by name, so renaming those properties breaks the animation.
    Alpha = 0f;
    Scale = 1.3f;
    _isVisible = true;
    Go.to(this, _transitionTime, 
      new GoTweenConfig()
        .floatProp("Alpha", 1f)
        .floatProp("Scale", 1f)
        .setEaseType(GoEaseType.BackOut));
  }

  private void HideAlert()
  {
    Successometer.Instance.Squelch(false);
    // Reverses the show tween; views, blocker and state are reset only in onComplete, after the
    // fade.
    Go.to(this, _transitionTime,
      new GoTweenConfig()
        .floatProp("Alpha", 0f)
        .floatProp("Scale", 1.3f)
        .setEaseType(GoEaseType.BackIn)
        .onComplete((t) =>
        {
          ResetToDefault();
          _colliderBlocker.SetActive(false); 
          _isVisible = false;
          _currentAlertView = null;
        }));
  }

  private AlertViewData GetAlertData(string header, string body, string[] buttonTexts)
  {
    AlertViewData data = new AlertViewData();
    data.header = header;
    data.body = body;
    data.buttonTexts = buttonTexts;
    return data;
  }

  private void ButtonPressed(int buttonIndex)
  {
    // Hiding starts before the callback runs, so a Show made from inside the callback returns
    // early because _isVisible stays true until the fade-out completes.
    if (!_doNotHide)
    {
      HideAlert();
    }

    if (_onPress != null)
    {
      _onPress(buttonIndex);

      if (!_doNotHide)  // Prevent from being called again when it doesn't hide, such as a reward exchange.
      {
        _onPress = null;
      }
    }
  }

  private void ResetToDefault()
  {
    _oneButtonAlert.SetActive(false);
    _twoButtonAlert.SetActive(false);
    _challengeAlert.SetActive(false);
  }
}
