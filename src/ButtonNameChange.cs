/*
 * Stores a button caption and copies it to both the normal and pressed labels on every set,
 * storing null as an empty string.
 */
using UnityEngine;

public class ButtonNameChange : BehaviourBase
{
	public Label buttonLabel;
	public Label pressedButtonLabel;
	private string _name;

	public string Name
	{
		get
		{
			return this._name;
		}
		set
		{
			if (value == null)
			{
				this._name = string.Empty;
			}
			else
			{
				this._name = value;
			}
			if (this.buttonLabel != null)
			{
				this.buttonLabel.text = this._name;
			}
			if (this.pressedButtonLabel != null)
			{
				this.pressedButtonLabel.text = this._name;
			}
		}
	}
}
