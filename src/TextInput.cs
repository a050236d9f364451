using System;
using UnityEngine;

[ExecuteInEditMode]
public class TextInput : BehaviourBase
{
	public enum TextInputState
	{
		Empty,
		Idle,
		Selected
	}

	public tk2dUIItem selectionUIItem;
	public Label inputLabel;
	public Label placeholderLabel;

	public string placeholderText;
	public int maxCharacterLength;

	public TouchScreenKeyboardType KeyboardType;
	public bool autocorrect;
	public bool secure;
	
	/// <summary>
	/// Non-null only while a keyboard session is open; InputSelected refuses to open a second one
	/// while it is set.
	/// </summary>
	private DeviceKeyboard _keyboard;
	private TextInputState _state;
	private string _text;
	private string _display;
	
	public static event Action KeyboardWillOpen;
	public static event Action KeyboardDidClose;

	public TextInputState State
	{
		get { return _state; }
		set
		{
			if (_state == value)
			{
				return;
			}
		
			_state = value;
			UpdateLabelForState();
		}
	}
	
	/// <summary>
	/// Setting Text truncates to maxCharacterLength when that is non-zero, so with a limit of 5,
	/// "abcdefg" becomes "abcde". Zero means no limit.
	/// </summary>
	public string Text
	{
		get { return _text; }
		set
		{
			if (string.Equals(_text, value))
			{
				return;
			}

			_text = value;
			
			if (maxCharacterLength != 0 && _text.Length > maxCharacterLength)
			{
				_text = _text.Substring(0, maxCharacterLength);
			}
			
			// The display copy is masked in secure mode while _text keeps the real characters for
			// the keyboard and callers.
			_display = secure ? _text.Mask() : _text;
			
			// While selected the state stays Selected and only the label is refreshed; otherwise
			// emptiness decides Empty or Idle.
			if (!IsSelected)
			{
				State = string.IsNullOrEmpty(_text) ? TextInputState.Empty : TextInputState.Idle;
			}
			else
			{
				UpdateLabelForState();
			}

			// Pushes truncated text back to the open keyboard so the device cannot hold more
			// characters than the field accepts.
			if (_keyboard != null)
			{
				_keyboard.Update(_text);
			}
		}
	}
	
	public bool IsSelected
	{
		get { return State == TextInputState.Selected; }
	}
	
	public string Name
	{
		get { return gameObject.name; }
	}
	
	private void Awake()
	{
		if (selectionUIItem == null)
		{
			selectionUIItem = GetComponent<tk2dUIItem>();
		}
		
		UpdateLabelForState();
	}
	
	private void OnEnable()
	{
		// Any press anywhere reaches AnythingElseTapped, which deselects unless the press was on
		// this field's own item.
		tk2dUIManager.Instance.OnAnyPress += AnythingElseTapped;
		selectionUIItem.OnClick += InputSelected;
	}


	
	private void OnDisable()
	{
		tk2dUIManager.Instance.OnAnyPress -= AnythingElseTapped;
		selectionUIItem.OnClick -= InputSelected;
		// Closing the keyboard here stops a disabled field from still receiving keyboard
		// callbacks.
		KeyboardRelease();
	}
	
	private void InputSelected()
	{
		if (IsSelected)
		{
			return;
		}
		
		State = TextInputState.Selected;

		if (_keyboard != null)
		{
			return;
		}

		_keyboard = new DeviceKeyboard();
		_keyboard.KeyboardDidUpdate += KeyboardDidUpdate;
		_keyboard.KeyboardDidComplete += KeyboardDidComplete;
		_keyboard.KeyboardWillOpen += KeyboardWillOpenEventHandler;
		_keyboard.Open(Text, KeyboardType, autocorrect, secure);
	}
	
	private void InputDeselected()
	{
		State = string.IsNullOrEmpty(Text) ? TextInputState.Empty : TextInputState.Idle;
		KeyboardRelease();
	}
	
	private void AnythingElseTapped()
	{
		if (IsSelected && tk2dUIManager.Instance.PressedUIItem != selectionUIItem)
		{
			InputDeselected();
		}
	}
	
	private void KeyboardDidUpdate(string value)
	{
		Text = value;
	}
	
	/// <summary>
	/// Text is assigned before deselecting so the final value decides between Empty and Idle.
	/// </summary>
	private void KeyboardDidComplete(string value)
	{
		if (KeyboardDidClose != null)
		{
			KeyboardDidClose();
		}
		
		Text = value;
		
		if (IsSelected)
		{
			InputDeselected();
		}
	}

	private void KeyboardWillOpenEventHandler()
	{
		if (KeyboardWillOpen != null)
		{
			KeyboardWillOpen();
		}
	}

	private void KeyboardRelease()
	{
		if (_keyboard != null)
		{
			_keyboard.KeyboardDidUpdate -= KeyboardDidUpdate;
			_keyboard.KeyboardDidComplete -= KeyboardDidComplete;
			_keyboard.KeyboardWillOpen -= KeyboardWillOpenEventHandler;
			_keyboard.Close();
			_keyboard = null;
		}
	}
	
	private void UpdateLabelForState()
	{
		// A trailing bar stands in for a caret while the field is selected.
		inputLabel.text = IsSelected ? _display + "|" : _display;

		if (State == TextInputState.Empty)
		{
			if (placeholderLabel != null)
			{
				placeholderLabel.text = placeholderText;
				placeholderLabel.CachedGameObject.SetActive(true);
			}
			inputLabel.CachedGameObject.SetActive(false);
		}
		else
		{
			if (placeholderLabel != null)
			{
				placeholderLabel.CachedGameObject.SetActive(false);
			}
			inputLabel.CachedGameObject.SetActive(true);
		}
	}
}
