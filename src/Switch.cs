/*
 * Turns a Button into an on/off toggle: each tap flips IsOn, which sets the button's visual state
 * and raises OnSwitchChanged when the value actually changes.
 */
using UnityEngine;

public class Switch : MonoBehaviour {
	
	#region Switch state events
	
	public event System.Action<Switch, bool> OnSwitchChanged;
	
	#endregion
	
	#region Public Properties

	public Button button;
	
	public bool IsOn {
		get {
			return _isOn;
		}
		set {
			// The event fires before _isOn is stored, so handlers reading IsOn still see the old
			// value.
			if (_isOn != value && OnSwitchChanged != null) {
				OnSwitchChanged(this, value);
			}
			
			_isOn = value;
			
			if (_isOn) {
				button.State = Button.StateType.ToggledOn;
			} else {
				button.State = Button.StateType.Normal;
			}
		}
	}
	
	public bool IsTouchEnabled {
		get {
			return button.IsTouchEnabled;
		}
		set {
			button.IsTouchEnabled = value;
		}
	}
	
	#endregion
	
	#region Private Properties
	
	private bool _isOn = true;
	
	#endregion
	
	#region MonoBehaviour Callbacks
	
	public void Awake ()
	{
		if (button == null) {
			button = GetComponent<Button>();
		}
	}
	
	public void Start () 
	{
		button.OnTap += HandleOnTap;
		// Pushes the initial value, which defaults to on, into the button's state; the event does
		// not fire because the value is unchanged.
		IsOn = _isOn;
	}
	
	#endregion
	
	#region Private Methods
	
	private void HandleOnTap (Button button)
	{
		IsOn = !_isOn;
	}
	
	#endregion
}
