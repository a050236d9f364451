using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Wraps a Unity TouchScreenKeyboard and polls it each frame through a coroutine on CoroutineProxy.
/// </summary>
public class DeviceKeyboard
{
	public event Action<string> KeyboardDidUpdate;
	public event Action<string> KeyboardDidComplete;
	public event Action KeyboardWillOpen;
	
	private TouchScreenKeyboard _touchScreenKeyboard;

	public void Open(string text, TouchScreenKeyboardType type, bool autocorrect, bool secure)
	{
		if (KeyboardWillOpen != null)
		{
			KeyboardWillOpen();
		}
		// Multiline and alert are always false and the keyboard's placeholder is left at its
		// default.
		_touchScreenKeyboard = TouchScreenKeyboard.Open(text, type, autocorrect, false, secure, false);
		CoroutineProxy.Instance.StartCoroutine(DeviceKeyboardCoroutine());
	}
	
	/// <summary>
	/// Reports the current text as complete before hiding the keyboard; a keyboard that already
	/// finished is not deactivated again.
	/// </summary>
	public void Close()
	{
		if (_touchScreenKeyboard != null && KeyboardDidComplete != null)
		{
			KeyboardDidComplete(_touchScreenKeyboard.text);
		}
		
		if (_touchScreenKeyboard != null && !_touchScreenKeyboard.done)
		{
			_touchScreenKeyboard.active = false;
		}
		
		_touchScreenKeyboard = null;
	}
	
	public void Update(string text)
	{
		if (_touchScreenKeyboard != null)
		{
			_touchScreenKeyboard.text = text;
		}
	}
	
	public IEnumerator DeviceKeyboardCoroutine()
	{
		// Waits one second before polling, presumably so the keyboard has time to become active;
		// polling earlier would see it inactive and end at once.
		yield return new WaitForSeconds(1);
		
		while (_touchScreenKeyboard != null && _touchScreenKeyboard.active && !_touchScreenKeyboard.done)
		{
			if (KeyboardDidUpdate != null)
			{
				KeyboardDidUpdate(_touchScreenKeyboard.text);
			}
			yield return null;
		}
		
		// After Close the field is null, so no second completion is reported; KeyboardDidComplete
		// has no null check here and needs a listener.
		if (_touchScreenKeyboard != null)
		{
			string completedText = _touchScreenKeyboard.text;
			_touchScreenKeyboard = null;
			KeyboardDidComplete(completedText);
		}
	}
}
