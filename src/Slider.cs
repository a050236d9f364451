/*
 * A horizontal slider whose state is a raw fraction from 0 to 1. It maps onto MinValue..MaxValue
 * for Value and onto an x range from minus to plus half the ViewFrame width for the thumb. A tap
 * jumps the thumb to the touch, and while the thumb is held Update follows the touch each frame.
 * Both paths clamp x and derive the raw value, which resizes the filled groove and raises
 * OnValueChanged. Layout sizes the grooves and collider at Start and after each Autolayout update.
 */
using UnityEngine;
using System;

[RequireComponent(typeof(BoxCollider2D))]
[RequireComponent(typeof(ViewFrame))]
[RequireComponent(typeof(tk2dUIItem))]
public class Slider : BehaviourBase 
{
	public float MinValue = 0f;
	public float MaxValue = 1f;
	public event Action<Slider> OnValueChanged;
	public Transform Thumb;
	public tk2dSlicedSprite FilledGroove;
	public tk2dSlicedSprite UnfilledGroove;

	private float __rawValue = 0;
	private float _rawValue 
	{
		get 
		{
			return __rawValue;
		}
		set 
		{
			// Every assignment, even of an unchanged value, resizes the filled groove and raises
			// OnValueChanged.
			__rawValue = Mathf.Clamp01(value);
			LayoutGroove();
			if (OnValueChanged != null)
			{
				OnValueChanged(this);
			}
		}
	}

	public float Value 
	{
		get 
		{
			return Mathf.Lerp(MinValue, MaxValue, _rawValue);
		}
		set
		{
			value = Mathf.Clamp(value, MinValue, MaxValue);
			// Example: with MinValue 10 and MaxValue 20, setting 25 clamps to 20 and gives raw 1;
			// setting 15 gives raw 0.5 and puts the thumb at x 0.
			_rawValue = Mathf.InverseLerp(MinValue, MaxValue, value);
			SetThumbPositionForRawValue();
		}
	}

	private tk2dUIItem _uiItem;
	private ViewFrame _viewFrame;
	private bool _isDraggingThumb = false;

	private float _width
	{
		get 
		{
			// Before Awake finds the ViewFrame the width is 0, so the thumb and the filled groove
			// collapse to x 0.
			if (_viewFrame == null)
			{
				return 0f;
			}

			return _viewFrame.Size.x;
		}
	}

	private float _minX
	{
		get
		{
			return -_width / 2f;
		}
	}

	private float _maxX
	{
		get
		{
			return _width / 2f;
		}
	}

	#region Life cycle

	public void Awake()
	{
		_viewFrame = GetComponent<ViewFrame>();

		_uiItem = GetComponent<tk2dUIItem>();
		_uiItem.OnClick += OnClick;

		tk2dUIItem thumbItem = Thumb.gameObject.GetComponent<tk2dUIItem>();
		if (thumbItem == null)
		{
			thumbItem = Thumb.gameObject.AddComponent<tk2dUIItem>();
		}
		thumbItem.OnDown += OnThumbDown;
		thumbItem.OnRelease += OnThumbRelease;
		thumbItem.UpdateParent();

		Autolayout autolayout = GetComponent<Autolayout>();
		if (autolayout != null)
		{
			autolayout.LayoutUpdated += Layout;
		}
	}

	public void Start()
	{
		Layout();
	}

	#endregion

	#region Drag

	public void OnClick()
	{
		float x = LocalTouchPosition().x;
		x = Mathf.Clamp(x, _minX, _maxX);

		Thumb.localPosition = new Vector3(x, Thumb.localPosition.y, Thumb.localPosition.z);

		SetRawValueFromThumbPosition();
	}

	public void OnThumbDown()
	{
		_isDraggingThumb = true;
	}

	public void OnThumbRelease()
	{
		_isDraggingThumb = false;
	}

	public void Update()
	{
		if (_isDraggingThumb)
		{
			float x = LocalTouchPosition().x;
			x = Mathf.Clamp(x, _minX, _maxX);

			Thumb.localPosition = new Vector3(x, Thumb.localPosition.y, Thumb.localPosition.z);

			SetRawValueFromThumbPosition();
		}
	}

	#endregion

	#region Layout

	public void Layout()
	{
		if (CachedTransform.localScale != Vector3.one)
		{
			Debug.LogWarning("Slider scale is not 1,1,1");
		}

		FilledGroove.transform.localPosition = new Vector3(-_width / 2f, 0f, -0.5f);
		UnfilledGroove.transform.localPosition = Vector3.zero;
		Thumb.transform.localPosition = new Vector3(0f, 0f, -1f);

		FilledGroove.anchor = tk2dBaseSprite.Anchor.MiddleLeft;

		UnfilledGroove.dimensions = new Vector2(_width, UnfilledGroove.dimensions.y);

		// The collider is only widened, never narrowed, so a collider larger than the track keeps
		// its size.
		if (CachedBoxCollider.size.x < _width)
		{
			CachedBoxCollider.size = new Vector2(_width, CachedBoxCollider.size.y);
		}

		LayoutGroove();
		SetThumbPositionForRawValue();
	}

	private void LayoutGroove()
	{
		FilledGroove.dimensions = new Vector2(_rawValue * _width, FilledGroove.dimensions.y);
	}

	#endregion

	#region Helpers

	private void SetRawValueFromThumbPosition()
	{
		float x = Thumb.localPosition.x;

		// InverseLerp maps the thumb's x back to 0..1: for width 200, x -50 gives 0.25.
		_rawValue = Mathf.InverseLerp(_minX, _maxX, x);
	}

	private void SetThumbPositionForRawValue()
	{
		float x = Mathf.Lerp(_minX, _maxX, _rawValue);
		x = Mathf.Clamp(x, _minX, _maxX);

		Thumb.localPosition = new Vector3(x, Thumb.localPosition.y, Thumb.localPosition.z);
	}

	private Vector3 LocalTouchPosition()
	{
		// Uses the main camera and the item's current touch, then converts to this slider's local
		// space, so x is relative to the slider's origin.
		Vector3 position = Camera.main.ScreenToWorldPoint(_uiItem.Touch.position);
		position = CachedTransform.InverseTransformPoint(position);

		return position;
	}

	#endregion
}
