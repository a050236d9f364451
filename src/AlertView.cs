/*
 * Renders one alert: fills header, body and button labels from AlertViewData, sizes the background
 * to the body text, and passes alpha and scale to its parts. A tap raises OnButtonPress with index
 * 0 and disables the button collider; OnEnable re-enables it when the view is activated again.
 * Subclasses extend the virtual steps for more buttons.
 */
using UnityEngine;
using System.Linq;

public class AlertViewData
{
  public string header;
  public string body;
  public string[] buttonTexts;
}

public class AlertView : BehaviourBase
{
  public delegate void OnPress(int buttonIndex);

  protected const string DefaultButtonText = "OK";

  public AlertView.OnPress OnButtonPress;

  [Header("Container")]
  [SerializeField]
  protected Transform _containerTransform;
  [SerializeField]
  protected ViewFrame _containerViewFrame;
  [SerializeField]
  protected tk2dSlicedSprite _backgroundSprite;
  /// <summary>
  /// Fixed height added to the body label's predicted height in CalculateAndSetBodyFrame.
  /// </summary>
  [SerializeField]
  private float _containerHeight = 115;

  [Header("Labels")]
  [SerializeField]
  private Label _headerLabel;
  [SerializeField]
  private Label _bodyLabel;

  [Header("Button")]
  [SerializeField]
  protected GameObject _buttonGO;
  [SerializeField]
  protected StandardButton _button;
  [SerializeField]
  protected BoxCollider2D _buttonCollider;

  private bool _areButtonsInited;

  protected float _alpha;
  private float _scale = 1f;

  public float Alpha
  {
    get
    {
      return _alpha;
    }
    set
    {
      // An unchanged value skips updating every part.
      if (value == _alpha) return;

      _alpha = value;
      ChangeAlpha();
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
      if (value == _scale) return;

      _scale = value;
      ChangeScale();
    }
  }

  protected void Start()
  {
    InitButtons();
  }

  protected void OnEnable()
  {
    EnableButtonCollider();
  }

  public void SetActive(bool value)
  {
    CachedGameObject.SetActive(value);
  }

  public virtual void GenerateAlert(AlertViewData data)
  {
    _headerLabel.text = data.header;
    _bodyLabel.text = data.body;
    SetButtonText(data.buttonTexts);
    CalculateAndSetBodyFrame();
  }

  protected virtual void SetButtonText(string[] buttonTexts)
  {
    string defaultButtonText = DefaultButtonText;
    // An empty array, or a null or empty first text, keeps the default "OK"; for example, a
    // one-element array holding an empty string shows "OK".
    if (buttonTexts.Any() && (string.IsNullOrEmpty(buttonTexts[0]) == false))
    {
      defaultButtonText = buttonTexts[0];
    }
    _button.Text = defaultButtonText;
  }

  protected virtual void CalculateAndSetBodyFrame()
  {
    Vector2 bodyPredictedSize = _bodyLabel.PredictSize(_bodyLabel.text);
    // With a predicted body height of 60 and the default 115, background and frame become 175
    // high; their widths are kept.
    float containerHeight = bodyPredictedSize.y + _containerHeight;

    _backgroundSprite.dimensions = new Vector2(_backgroundSprite.dimensions.x, containerHeight);
    _containerViewFrame.Size = new Vector2(_containerViewFrame.Size.x, containerHeight);
  }

  protected virtual void InitButtons()
  {
    // Subscribed once in Start, so enabling the view again does not add a second handler.
    _button.OnTap += OnButtonPressed;
  }

  protected virtual void ChangeAlpha()
  {
    _backgroundSprite.alpha = _alpha;
    _headerLabel.Alpha = _alpha;
    _bodyLabel.Alpha = _alpha;
    _button.Alpha = _alpha;
  }

  protected void ChangeScale()
  {
    Vector3 scale = new Vector3(_scale, _scale, 1f);
    _containerTransform.localScale = scale;
  }

  protected virtual void EnableButtonCollider()
  {
    _buttonCollider.enabled = true;
  }

  private void OnButtonPressed(Button button)
  {
    if (OnButtonPress != null)
    {
      OnButtonPress(0);
    }

    _buttonCollider.enabled = false;  // Disables collider so occurrence only happens on it being pressed, rather than when mouse is let go anywhere after the alert is up.
  }
}
