/*
 * Drives a navigation bar with three slots (left, right and right-context), each showing at most
 * one of several preassigned Button objects chosen by a mode enum. Setting a mode hides and
 * unhooks the previous button, picks the new one and calls an overridable hook. It then shows the
 * new button and hooks its taps to a proxy. Proxies forward taps to private Action events only
 * while ButtonsEnabled is true. Because every mode setter clears its slot's action, a mode must be
 * set before its action.
 */
using System;
using UnityEngine;

public class NavBar : MonoBehaviour
{
    public enum LeftButtonModeType
    {
        None,
        Close,
        Back,
        Burger
    }

    public enum RightButtonModeType
    {
        None,
        Info,
        New,
        Burger,
        Invite,
        Chat,
        Refresh
    }

    /// <summary>
    /// Replaces, rather than adds to, the slot's handlers: the clear step leaves this one action as
    /// the only subscriber.
    /// </summary>
    public void SetLeftButtonAction(Action action)
    {
        ClearLeftButtonAction();
        OnLeftButtonClick += action;
    }

    public void SetRightButtonAction(Action action)
    {
        ClearRightButtonAction();
        OnRightButtonClick += action;
    }

    public void SetRightContextButtonAction(Action action)
    {
        ClearRightContextButtonAction();
        OnRightContextButtonClick += action;
    }

    /// <summary>
    /// This action runs when the context button reports OnDisabledTap, so taps on a disabled button
    /// can still be answered.
    /// </summary>
    public void SetRightContextButtonDisabledAction(Action action)
    {
        ClearRightContextButtonDisabledAction();
        OnRightContextButtonDisabledClick += action;
    }

    #region MonoBehaviour

    /// <summary>
    /// Writes the backing fields directly instead of going through the setters, so no button is
    /// hidden or shown and no action is cleared here.
    /// </summary>
    public virtual void Start()
    {
        _leftButtonMode = LeftButtonModeType.None;
        _rightButtonMode = RightButtonModeType.None;
        _rightContextButtonMode = RightButtonModeType.None;
    }

    #endregion

    #region Public properties

    /// <summary>
    /// Checked by every click proxy. While it is false, taps are dropped for all slots, including
    /// disabled taps.
    /// </summary>
    public bool ButtonsEnabled;

    public Button LeftCloseButton;
    public Button LeftBackButton;
    public Button LeftBurgerButton;

    public Button RightInfoButton;
    public Button RightNewButton;
    public Button RightBurgerButton;
    public Button RightInviteButton;
    public Button RightChatButton;
    public Button RightRefreshButton;

    public virtual LeftButtonModeType LeftButtonMode
    {
        get { return _leftButtonMode; }
        set
        {
            ClearLeftButtonAction();

            _leftButtonMode = value;

            // The old button must be unhooked before _leftButton is reassigned. Otherwise its
            // proxy subscription would stay attached with no reference left to remove it.
            if (_leftButton != null)
            {
                _leftButton.OnTap -= LeftButtonClickProxy;
                _leftButton.CachedGameObject.SetActive(false);
            }

            switch (_leftButtonMode)
            {
                case LeftButtonModeType.None:
                    _leftButton = null;
                    break;
                case LeftButtonModeType.Close:
                    _leftButton = LeftCloseButton;
                    break;
                case LeftButtonModeType.Back:
                    _leftButton = LeftBackButton;
                    break;
                case LeftButtonModeType.Burger:
                    _leftButton = LeftBurgerButton;
                    break;
            }

            // The subclass hook runs after the new button is chosen but before that button is
            // activated and subscribed.
            OnLeftButtonModeChanged(_leftButtonMode);

            if (_leftButton != null)
            {
                _leftButton.CachedGameObject.SetActive(true);
                _leftButton.OnTap += LeftButtonClickProxy;
            }
        }
    }

    public RightButtonModeType RightButtonMode
    {
        get { return _rightButtonMode; }
        set
        {
            ClearRightButtonAction();

            _rightButtonMode = value;

            if (_rightButton != null)
            {
                _rightButton.OnTap -= RightButtonClickProxy;
                _rightButton.CachedGameObject.SetActive(false);
            }

            switch (_rightButtonMode)
            {
                case RightButtonModeType.None:
                    _rightButton = null;
                    break;
                case RightButtonModeType.Info:
                    _rightButton = RightInfoButton;
                    break;
                case RightButtonModeType.New:
                    _rightButton = RightNewButton;
                    break;
                case RightButtonModeType.Burger:
                    _rightButton = RightBurgerButton;
                    break;
                case RightButtonModeType.Invite:
                    _rightButton = RightInviteButton;
                    break;
            }

            OnRightButtonModeChanged(_rightButtonMode);

            if (_rightButton != null)
            {
                _rightButton.CachedGameObject.SetActive(true);
                _rightButton.OnTap += RightButtonClickProxy;
            }
        }
    }

    public RightButtonModeType RightContextButtonMode
    {
        get { return _rightContextButtonMode; }
        set
        {
            // Both the tap action and the disabled-tap action are cleared, so both must be set
            // again after changing this mode.
            ClearRightContextButtonAction();
            ClearRightContextButtonDisabledAction();

            _rightContextButtonMode = value;

            if (_rightContextButton != null)
            {
                _rightContextButton.OnTap -= RightContextButtonClickProxy;
                _rightContextButton.OnDisabledTap -= RightContextButtonDisabledClickProxy;
                _rightContextButton.CachedGameObject.SetActive(false);
            }

            switch (_rightContextButtonMode)
            {
                case RightButtonModeType.None:
                    _rightContextButton = null;
                    break;
                case RightButtonModeType.Chat:
                    _rightContextButton = RightChatButton;
                    break;
                case RightButtonModeType.Refresh:
                    _rightContextButton = RightRefreshButton;
                    break;
            }

            OnRightContextButtonModeChanged(_rightContextButtonMode);

            if (_rightContextButton != null)
            {
                _rightContextButton.CachedGameObject.SetActive(true);
                _rightContextButton.OnTap += RightContextButtonClickProxy;
                _rightContextButton.OnDisabledTap += RightContextButtonDisabledClickProxy;
            }
        }
    }

    protected virtual void OnRightButtonModeChanged(RightButtonModeType mode)
    {
    }

    protected virtual void OnRightContextButtonModeChanged(RightButtonModeType mode)
    {
    }

    protected virtual void OnLeftButtonModeChanged(LeftButtonModeType mode)
    {
    }

    /// <summary>
    /// Removes each subscribed delegate, one by one, from a snapshot of the invocation list,
    /// leaving the event null. It does nothing when no handler is set.
    /// </summary>
    public void ClearLeftButtonAction()
    {
        if (OnLeftButtonClick != null)
        {
            var a = OnLeftButtonClick.GetInvocationList();
            foreach (var b in a)
                OnLeftButtonClick -= b as Action;
        }
    }

    public void ClearRightButtonAction()
    {
        if (OnRightButtonClick != null)
        {
            var a = OnRightButtonClick.GetInvocationList();
            foreach (var b in a)
                OnRightButtonClick -= b as Action;
        }
    }

    public void ClearRightContextButtonAction()
    {
        if (OnRightContextButtonClick != null)
        {
            var a = OnRightContextButtonClick.GetInvocationList();
            foreach (var b in a)
                OnRightContextButtonClick -= b as Action;
        }
    }

    public void ClearRightContextButtonDisabledAction()
    {
        if (OnRightContextButtonDisabledClick != null)
        {
            var a = OnRightContextButtonDisabledClick.GetInvocationList();
            foreach (var b in a)
                OnRightContextButtonDisabledClick -= b as Action;
        }
    }

    #endregion

    #region Private properties

    /// <summary>
    /// These events hold the handlers behind the proxies. They are private, so callers change them
    /// only through the Set and Clear methods.
    /// </summary>
    private event Action OnRightButtonClick;
    private event Action OnRightContextButtonClick;
    private event Action OnRightContextButtonDisabledClick;
    private event Action OnLeftButtonClick;

    private Button _rightButton;
    private Button _rightContextButton;
    private Button _leftButton;

    /// <summary>
    /// Modes start as None, which maps to a null button, so an empty slot never has a proxy hooked.
    /// </summary>
    private LeftButtonModeType _leftButtonMode;
    private RightButtonModeType _rightButtonMode;
    private RightButtonModeType _rightContextButtonMode;

    /// <summary>
    /// Subscribed to Button.OnTap by the mode setter. The Button argument is not used, and the
    /// action runs only if ButtonsEnabled is true and an action is set.
    /// </summary>
    public void LeftButtonClickProxy(Button button)
    {
        if (!ButtonsEnabled)
            return;

        if (OnLeftButtonClick != null)
            OnLeftButtonClick();
    }

    public void RightButtonClickProxy(Button button)
    {
        if (!ButtonsEnabled)
            return;

        if (OnRightButtonClick != null)
            OnRightButtonClick();
    }

    public void RightContextButtonClickProxy(Button button)
    {
        if (!ButtonsEnabled)
            return;

        if (OnRightContextButtonClick != null)
            OnRightContextButtonClick();
    }

    /// <summary>
    /// Uses the same gate as the other proxies and is wired to the context button's OnDisabledTap.
    /// </summary>
    public void RightContextButtonDisabledClickProxy(Button button)
    {
        if (!ButtonsEnabled)
            return;

        if (OnRightContextButtonDisabledClick != null)
            OnRightContextButtonDisabledClick();
    }

    #endregion
}
