using UnityEngine;

/// <summary>
/// A button that contains a normal state sprite and a pressed state sprite with the same text on both.
/// On a press, we will show the pressed state game object, and on release we will show the normal state game object.
/// </summary>
public class StandardButton : Button
{
	private Label _textLabel;

	private Label _pressedTextLabel;

	tk2dBaseSprite _normalSprite;

	tk2dBaseSprite _pressedSprite;

	private bool _hasGottenRefs;

	public string Text
	{
		get { return _text; }
		set
		{
			// Called before assignment so that GetRefs, if it runs for the first time, cannot
			// overwrite the new value with the label's original text.
			GetRefs();
			_text = value;
			if (_textLabel != null)
			{
				_textLabel.text = _text;
			}
			if (_pressedTextLabel != null)
			{
				_pressedTextLabel.text = _text;
			}
		}
	}

	private string _text;

	public float Alpha
	{
		get { return _alpha; }
		set
		{
			GetRefs();
			_alpha = value;
			if (_textLabel != null)
			{
				_textLabel.Alpha = _alpha;
			}
			if (_pressedTextLabel != null)
			{
				_pressedTextLabel.Alpha = _alpha;
			}
			if (_normalSprite != null)
			{
				_normalSprite.alpha = _alpha;
			}
			if (_pressedSprite != null)
			{
				_pressedSprite.alpha = _alpha;
			}
		}
	}

	private float _alpha = 1f;

	public override void Awake()
	{
		base.Awake();
		GetRefs();
	}

	public void GetRefs()
	{
		// Runs only once; children added later are not picked up.
		if (_hasGottenRefs)
			return;
		_hasGottenRefs = true;

		if (NormalGameObject != null)
		{
			// Passing true includes inactive children, since the state object not being shown is
			// usually disabled.
			Label[] l = NormalGameObject.GetComponentsInChildren<Label>(true);
			if (l.Length <= 0)
			{
				_textLabel = null;
			}
			else
			{
				// Only the first label and the first sprite found in each state are kept in sync.
				_textLabel = l[0];
				// The text and alpha start out copied from the normal label, so the getters
				// reflect what is authored before any set.
				_text = _textLabel.text;
				_alpha = _textLabel.Alpha;
			}

			tk2dBaseSprite[] s = NormalGameObject.GetComponentsInChildren<tk2dBaseSprite>(true);
			if (s.Length <= 0)
			{
				_normalSprite = null;
			}
			else
			{
				_normalSprite = s[0];
			}
		}

		if (PressedGameObject != null)
		{
			Label[] l = PressedGameObject.GetComponentsInChildren<Label>(true);
			if (l.Length <= 0)
			{
				_pressedTextLabel = null;
			}
			else
			{
				_pressedTextLabel = l[0];
			}

			tk2dBaseSprite[] s = PressedGameObject.GetComponentsInChildren<tk2dBaseSprite>(true);
			if (s.Length <= 0)
			{
				_pressedSprite = null;
			}
			else
			{
				_pressedSprite = s[0];
			}
		}
	}
}
