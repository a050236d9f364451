/*
 * Turns tk2dUIItem down and release events into tap events with press visuals. A touch down
 * records the finger position and, unless the button is toggled on or disabled, raises OnDown and
 * shows the pressed visual. Update cancels the touch if the finger drifts too far, and a release
 * raises OnTap or OnDisabledTap. The State setter chooses which of three child objects is active,
 * and an optional coroutine measures how fast the button moves so touches on a moving button can
 * be ignored.
 */
using System;
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(tk2dUIItem))]
[RequireComponent(typeof(BoxCollider2D))]
public class Button : BehaviourBase
{
	public event Action<Button> OnTap;

	public event Action<Button> OnDown;

	public event Action<Button> OnDisabledTap;

	public bool IgnoreTapWhenMoving
	{
		get
		{
			return this.ignoreTapWhenMoving;
		}
		set
		{
			if (this.ignoreTapWhenMoving == value)
			{
				return;
			}
			this.ignoreTapWhenMoving = value;
			if (this.ignoreTapWhenMoving)
			{
				// This starts the sampling coroutine whose result OnTouchDown checks; OnEnable
				// starts it again when the flag is set.
				base.StartCoroutine(this.CalculateSpeed());
			}
		}
	}

	public bool IsTouchEnabled
	{
		get
		{
			return this.CachedCollider.enabled;
		}
		set
		{
			this.CachedCollider.enabled = value;
		}
	}

	public Button.StateType State
	{
		get
		{
			return this._state;
		}
		set
		{
			if (value == this._state)
			{
				return;
			}
			this._state = value;
			// Every visual is switched off first so only the new state's one stays on. Pressed and
			// ToggledOn share the pressed object, and Disabled falls back to the normal one.
			if (this.NormalGameObject != null)
			{
				this.NormalGameObject.SetActive(false);
			}
			if (this.PressedGameObject != null)
			{
				this.PressedGameObject.SetActive(false);
			}
			if (this.DisabledGameObject != null)
			{
				this.DisabledGameObject.SetActive(false);
			}
			if (this._state == Button.StateType.Normal)
			{
				if (this.NormalGameObject != null)
				{
					this.NormalGameObject.SetActive(true);
				}
			}
			else if (this._state == Button.StateType.Pressed || this._state == Button.StateType.ToggledOn)
			{
				if (this.PressedGameObject != null)
				{
					this.PressedGameObject.SetActive(true);
				}
			}
			else if (this._state == Button.StateType.Disabled)
			{
				if (this.DisabledGameObject != null)
				{
					this.DisabledGameObject.SetActive(true);
				}
				else
				{
					this.NormalGameObject.SetActive(true);
				}
			}
		}
	}

	public virtual void Awake()
	{
		this._uiItem = base.GetComponent<tk2dUIItem>();
		// _state already starts at Normal, so this assignment returns early and leaves the visuals
		// as they are in the scene.
		this.State = Button.StateType.Normal;
		this.ToggleButtonEvents(true);
	}

	public void OnEnable()
	{
		if (this.ignoreTapWhenMoving)
		{
			base.StartCoroutine(this.CalculateSpeed());
		}
	}

	public void Update()
	{
		if (this._isTouching)
		{
			Vector2 position = this._uiItem.Touch.position;
			float num = Vector2.Distance(this._touchDownPosition, position);
			// The cancel radius is set on touch down: 10 inside another UI item, 30 otherwise.
			if (num > this._cancelTouchDistance)
			{
				this.CancelTouch();
			}
		}
	}

	public void ToggleButtonEvents(bool on)
	{
		if (this._uiItem == null)
		{
			return;
		}
		if (on)
		{
			this._uiItem.OnRelease += this.OnTouchRelease;
			this._uiItem.OnDown += this.OnTouchDown;
		}
		else
		{
			this._uiItem.OnRelease -= this.OnTouchRelease;
			this._uiItem.OnDown -= this.OnTouchDown;
		}
	}

	private void OnTouchDown()
	{
		// _sqrSpeed is squared distance per second over the last sample. For example, moving 3
		// units in 0.1 s gives 9 / 0.1 = 90, which is above 60, so the touch is ignored.
		if (this.ignoreTapWhenMoving && this._sqrSpeed > 60f)
		{
			return;
		}
		if (this._uiItem.InternalGetIsChildOfAnotherUIItem())
		{
			this._cancelTouchDistance = 10f;
		}
		else
		{
			this._cancelTouchDistance = 30f;
		}
		this._touchDownPosition = this._uiItem.Touch.position;
		this._isTouching = true;
		// The touch stays tracked so a release can still raise OnTap or OnDisabledTap, but no
		// OnDown fires and no pressed visual appears.
		if (this.State == Button.StateType.ToggledOn || this.State == Button.StateType.Disabled)
		{
			return;
		}
		if (this.OnDown != null)
		{
			this.OnDown(this);
		}
		// Inside another UI item the pressed visual waits 0.1 s and appears only if the touch is
		// still live and the component enabled.
		if (this._uiItem.InternalGetIsChildOfAnotherUIItem())
		{
			base.DelayedLambda(0.1f, delegate
			{
				if (this._isTouching && base.enabled)
				{
					this.State = Button.StateType.Pressed;
				}
			});
		}
		else
		{
			this.State = Button.StateType.Pressed;
		}
	}

	private void OnTouchRelease()
	{
		if (!this._isTouching)
		{
			return;
		}
		// If released before the pressed visual appeared, it is shown for 0.2 s, and then the
		// touch ends and OnTap fires.
		if (this.State == Button.StateType.Normal)
		{
			this.State = Button.StateType.Pressed;
			base.DelayedLambda(0.2f, delegate
			{
				this.CancelTouch();
				if (this.OnTap != null)
				{
					this.OnTap(this);
				}
			});
		}
		else if (this.State == Button.StateType.Disabled)
		{
			this.CancelTouch();
			if (this.OnDisabledTap != null)
			{
				this.OnDisabledTap(this);
			}
		}
		else
		{
			// In the Pressed or ToggledOn state OnTap fires at once; CancelTouch leaves ToggledOn
			// in place.
			this.CancelTouch();
			if (this.OnTap != null)
			{
				this.OnTap(this);
			}
		}
	}

	private void CancelTouch()
	{
		this._isTouching = false;
		// Toggled-on and disabled states survive a cancelled touch, and a disabled component keeps
		// whatever state it has.
		if (base.enabled && this.State != Button.StateType.ToggledOn && this.State != Button.StateType.Disabled)
		{
			this.State = Button.StateType.Normal;
		}
	}

	private IEnumerator CalculateSpeed()
	{
		this._previousTime = Time.time;
		this._previousPosition = this.CachedTransform.position;
		for (;;)
		{
			// Each sample covers the time since the previous one, about 0.1 s; a zero interval
			// gives a speed of zero instead of a division by zero.
			float num = Time.time - this._previousTime;
			if (num == 0f)
			{
				this._sqrSpeed = 0f;
			}
			else
			{
				this._sqrSpeed = (this.CachedTransform.position - this._previousPosition).sqrMagnitude / num;
			}
			this._previousPosition = this.CachedTransform.position;
			this._previousTime = Time.time;
			yield return new WaitForSeconds(0.1f);
		}
	}

	public GameObject NormalGameObject;

	public GameObject PressedGameObject;

	public GameObject DisabledGameObject;

	public bool ignoreTapWhenMoving;

	private Button.StateType _previousState;

	private Button.StateType _state;

	private Vector2 _touchDownPosition;

	private bool _isTouching;

	private float _cancelTouchDistance;

	private tk2dUIItem _uiItem;

	private float _sqrSpeed;

	private Vector3 _previousPosition;

	private float _previousTime;

	public enum StateType
	{
		Normal,
		Pressed,
		ToggledOn,
		Disabled
	}
}
