using System;
using UnityEngine;

/// <summary>
/// Button group in which only the button at State is ToggledOn.
/// </summary>
public class Toggle : BehaviourBase
{
	public event Action<Toggle, int> OnToggleChanged;

	public Button[] buttons;

	/// <summary>
	/// Minus one means nothing is selected, so every button is Normal.
	/// </summary>
	private int _state = -1;
	public int State
	{
		get
		{
			return _state;
		}
		set
		{
			int oldState = _state;
			_state = value;

			// Buttons are restyled even when the value is unchanged; only the event depends on a
			// change.
			for (int i = 0; i < buttons.Length; i++)
			{
				Button button = buttons[i];

				if (i == _state)
				{
					button.State = Button.StateType.ToggledOn;
				}
				else
				{
					button.State = Button.StateType.Normal;
				}
			}

			if (oldState != _state && OnToggleChanged != null)
			{
				OnToggleChanged(this, _state);
			}
		}
	}
	
	public bool IsTouchEnabled
	{
		get
		{
			foreach (Button button in buttons)
			{
				if (!button.IsTouchEnabled)
				{
					return false;
				}
			}
			return true;
		}
		set
		{
			foreach (Button button in buttons)
			{
				button.IsTouchEnabled = value;
			}
		}
	}

	public void Start()
	{
		foreach (Button button in buttons)
		{
			button.OnTap += OnButtonClick;
		}
	}

	public void OnButtonClick(Button clickedButton)
	{
		// A click on a button not in the array leaves State alone.
		int counter = 0;
		foreach (Button button in buttons)
		{
			if (button == clickedButton)
			{
				State = counter;
				break;
			}
			counter++;
		}
	}
}
