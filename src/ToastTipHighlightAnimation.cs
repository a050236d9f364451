using UnityEngine;
public class ToastTipHighlightAnimation : BehaviourBase
{
	public bool animateScale;
	public float scalePeriod = 1.0f;
	public float amplitude;

	public bool animateColor;
	public Color color1 = Color.white;
	public Color color2 = Color.white;
	public float colorPeriod = 1.0f;

	private tk2dBaseSprite _sprite;
	private float _startScale;

	private float Scale
	{
		get
		{
			return _sprite.scale.x;
		}
		set
		{
			_sprite.scale = new Vector3(value, value, 1);
		}
	}

	public void Awake()
	{
		_sprite = GetComponent<tk2dBaseSprite>();
		// The base is raised by amplitude so the sine swing starts at the original scale and peaks
		// at original plus twice the amplitude.
		_startScale = Scale + amplitude;
	}

	public void Update()
	{
		if (animateScale)
		{
			// The phase shift of minus pi/2 starts each cycle at the lowest point; one cycle lasts
			// scalePeriod seconds.
			Scale = _startScale + (Mathf.Sin((-Mathf.PI / 2.0f) + Time.time * 2.0f * Mathf.PI * (1.0f / scalePeriod)) * amplitude);
		}

		if (animateColor)
		{
			// Runs color1 to color2 and back once per colorPeriod seconds.
			_sprite.color = Color.Lerp(color1, color2, Mathf.PingPong(Time.time * 2.0f * (1.0f / colorPeriod), 1));
		}
	}
}
