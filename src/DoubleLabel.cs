/*
 * Drives two labels as one: SetText writes the same text to both, Alpha passes through to the
 * AlphaGroup fetched in Awake, and Scale sets equal x and y scale.
 */
using UnityEngine;

public class DoubleLabel : BehaviourBase
{
	public Label label1;
	public Label label2;
	private AlphaGroup _alpha;

	public void Awake()
	{
		this._alpha = base.GetComponent<AlphaGroup>();
	}

	public float Alpha
	{
		get
		{
			return this._alpha.Alpha;
		}
		set
		{
			this._alpha.Alpha = value;
		}
	}

	public float Scale
	{
		get
		{
			return this.CachedTransform.localScale.x;
		}
		set
		{
			this.CachedTransform.localScale = new Vector3(value, value, 1f);
		}
	}

	public void SetText(string text)
	{
		this.label1.text = text;
		this.label2.text = text;
	}
}
