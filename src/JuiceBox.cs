/*
 * Wraps a full-screen overlay so callers can set its alpha, uniform scale and position, and keeps
 * a front and a back label showing the same text.
 */
using UnityEngine;

public class JuiceBox : BehaviourBase
{
	public Label juiceBoxText;
	public Label juiceBoxBackText;
	public BoxCollider2D boxCollider;
	
	private AlphaGroup _alpha;

	public void Awake()
	{
		_alpha = this.GetComponent<AlphaGroup>();
		// The collider spans twice the screen width and the full screen height.
		this.boxCollider.size = new Vector3(ScreenManager.instance.screenSize.x * 2f, ScreenManager.instance.screenSize.y, 0);
	}

	public float Alpha 
	{
		get { return _alpha.Alpha; }
		set { _alpha.Alpha = value; }
	}

	public float Scale 
	{
		get { return CachedTransform.localScale.x; }
		// X and y take the same value while z stays 1; the getter reads only x.
		set { CachedTransform.localScale = new Vector3(value, value, 1f); }
	}

	public void UpdateText(string text)
	{
		juiceBoxText.text = text;
		juiceBoxBackText.text = text;
	}

	public void MoveToPosition(Vector3 pos)
	{
		CachedTransform.localPosition = pos;
	}
}
