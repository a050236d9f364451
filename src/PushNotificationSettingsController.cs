/*
 * Binds the push settings screen's four switches to the shared PushNotificationPreferences held by
 * Device.Instance, and shows them only for registered users. Populating copies the stored values
 * into the switches. It then opens or closes the drawer holding the sound, vibrate and light
 * switches to match the enabled setting. Turning notifications on posts to the server first and
 * opens the drawer only on success. The three other switches just change the stored preferences.
 */
using UnityEngine;
using LanroRia;

public class PushNotificationSettingsController : MonoBehaviour
{
	public Transform drawer;
	
	public Switch enabledSwitch;
	
	public Switch soundSwitch;
	public Switch vibrateSwitch;
	public Switch lightSwitch;
	
	/// <summary>
	/// The drawer's y when open, captured in Awake; the closed y is worked out from it.
	/// </summary>
	float _openDrawerY;
	
	public bool ShouldShow
	{
		get
		{
			if(Session.Instance.IsRegisteredUser) return true;
			return false;
		}
	}
	
	PushNotificationPreferences Preferences
	{
		get
		{
			return Device.Instance.PushNotificationPreferences;
		}
	}
	
	GoTween _drawerTween;

	public void Awake ()
	{
		// Read in Awake, before any tween has moved the drawer, so the scene layout position is
		// recorded.
		_openDrawerY = drawer.localPosition.y;
	}
	
	public void Start ()
	{
		RegisterSwitchEvents();
	}
	
	void EnableNotificationSettings(bool enabled)
	{
		AnimateDrawer(enabled);
		// The three sub-switches stop taking touches while closed; the enabled switch stays
		// active.
		ToggleAllColliders(enabled);
	}
	
	void ToggleAllColliders(bool isOn)
	{
		vibrateSwitch.IsTouchEnabled = isOn;
		soundSwitch.IsTouchEnabled = isOn;
		lightSwitch.IsTouchEnabled = isOn;
	}
	
	void AnimateDrawer(bool toOpen)
	{
		if(_drawerTween != null)
		{
			// Any running tween is destroyed first, so two tweens never move the drawer at once.
			_drawerTween.destroy();
		}
		
		Vector3 drawerPos = drawer.localPosition;
		drawerPos.y = _openDrawerY;
		
		if(!toOpen)
		{
			// Closed sits 118 above the open y; for example, an open y of -40 gives a closed y of
			// 78, reached over 0.4 seconds.
			drawerPos.y += 118f;
		}
		
		_drawerTween = Go.to(drawer, 0.4f, new GoTweenConfig()
	                                        .localPosition(drawerPos, false)
	                                        .setEaseType(GoEaseType.CubicInOut)
	                                        .onComplete((AbstractGoTween t) => { })
		                                   );
	}
	
	void RegisterSwitchEvents()
	{
		enabledSwitch.OnSwitchChanged += EnabledSwitchChanged;
		soundSwitch.OnSwitchChanged += SoundSwitchChanged;
		vibrateSwitch.OnSwitchChanged += VibrateSwitchChanged;
		lightSwitch.OnSwitchChanged += LightSwitchChanged;
	}
	
	public void PopulateAllNotificationFields()
	{
		// For guests the switches are left unpopulated and the drawer is left where it is.
		if(!ShouldShow) return;
		enabledSwitch.IsOn = Preferences.AreEnabled;
		soundSwitch.IsOn = Preferences.IsSoundOn;
		vibrateSwitch.IsOn = Preferences.IsVibrateOn;
		lightSwitch.IsOn = Preferences.IsLightOn;
		
		EnableNotificationSettings(Preferences.AreEnabled);
	}
	
	public void EnabledSwitchChanged(Switch buttonSwitch, bool isOn)
	{
		// The preference changes before the server answers; on failure the switch is turned back
		// off, and its change event turns the stored value back too.
		Preferences.AreEnabled = isOn;
		
		// Turning off closes the drawer and sends nothing here; the setter has already set
		// HasChanged.
		if(!isOn)
		{
			EnableNotificationSettings(isOn);
			return;
		}
		
		Successometer.Instance.Show("Sending...");
		Preferences.Post((ModelResponse response) =>
		{
			if(response.IsSuccess)
			{
				Successometer.Instance.Hide();
				EnableNotificationSettings(isOn);
			}
			else
			{
				buttonSwitch.IsOn = false;
				
				if (response.IsTimeout)
				{
					Successometer.Instance.TimeoutAndHide();
				}
				else
				{
					Successometer.Instance.FailAndHide();
				}
			}
		});
	}
	
	public void SoundSwitchChanged(Switch buttonSwitch, bool isOn)
	{
		// The sub-switches only store the value and set HasChanged; this class posts nothing for
		// them.
		Preferences.IsSoundOn = isOn;
	}
	
	public void VibrateSwitchChanged(Switch buttonSwitch, bool isOn)
	{
		Preferences.IsVibrateOn = isOn;
	}
	
	public void LightSwitchChanged(Switch buttonSwitch, bool isOn)
	{
		Preferences.IsLightOn = isOn;
	}
}
