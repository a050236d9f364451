/*
 * Scrolls a child content transform inside a constraint rectangle in response to tk2d press and
 * release, touch drags and scroll-wheel steps. OnDown starts a drag. Each Update first recomputes
 * _constraintOffset, the shift that would bring the content back inside the constraint. It then
 * follows the touch, pauses for one frame after a wheel step, coasts on decaying momentum while
 * the content is in bounds, or eases the content back when it is out of bounds. All movement goes
 * through ScrollBy and the ScrollPosition setter, which change only the axes enabled by
 * scrollHorizontal and scrollVertical.
 */
using UnityEngine;

[RequireComponent(typeof(tk2dUIItem))]
[RequireComponent(typeof(BoxCollider2D))]
public class DraggableView : BehaviourBase
{
	/// <summary>
	/// This constraint applies during momentum movement or scroll wheel
	/// movement not during drag movement.
	/// </summary>
	public bool shouldConstrain = true;
	/// <summary>
	/// Fraction of momentum left after one second of coasting; ApplyMomentum raises it to the power
	/// Time.deltaTime, so 0.3 over a 0.5 s frame multiplies momentum by about 0.55.
	/// </summary>
	public float momentumDampening = 0.3f;
	
	
	public delegate void OnDragFinished();
	/// <summary>
	/// Invoked from OnRelease only when ShouldHandleTouchEvents allows input, so with
	/// disableDragIfFits set and fitting content it does not fire.
	/// </summary>
	public OnDragFinished onDragFinished;
	/// <summary>
	/// When true, presses, releases and wheel steps are ignored while the content fits wholly
	/// inside the constraint rect.
	/// </summary>
	public bool disableDragIfFits;
	public bool scrollHorizontal;
	public bool scrollVertical;
	public Vector2 constraintCenter;
	public Vector2 constraintSize;
	public ViewFrame contentView;

	/// <summary>
	/// Zero when the content lies within the constraint on every enabled axis; recomputed only
	/// while shouldConstrain is true, otherwise it keeps its last value.
	/// </summary>
	private Vector3 _constraintOffset = Vector3.zero;
	/// <summary>
	/// Velocity in units per second, built up by OnDrag and OnScroll and spent by ApplyMomentum.
	/// </summary>
	private Vector3 _momentum = Vector3.zero;
	private bool _isDragging;
	/// <summary>
	/// Set by OnScroll and cleared by the next Update, which skips momentum and constraining for
	/// that frame.
	/// </summary>
	private bool _isScrolling;

	private Camera _camera;
	private tk2dUIItem _uiItem;
	private Vector3 _lastTouchPos;

	public Rect ConstraintRect
	{
		get
		{
			return RectExtensions.FromCenterAndSize(constraintCenter, constraintSize);
		}
	}

	public Rect ContentRect
	{
		get { return contentView.Rect; }
	}
	
	private Vector3 ScrollPosition
	{
		get
		{
			return contentView.CachedTransform.position;
		}
		// Only enabled axes are copied, so z and disabled axes keep their current values: with
		// only vertical enabled, setting (5, 3, 0) on (1, 1, 2) gives (1, 3, 2).
		set
		{
			Vector3 position = contentView.CachedTransform.position;
			if (scrollHorizontal)
			{
				position.x = value.x;
			}
			if (scrollVertical)
			{
				position.y = value.y;
			}

			contentView.CachedTransform.position = position;
		}
	}

	public void Awake()
	{
		// Logs a warning but carries on when either transform has non-unit local scale or the
		// content is not a direct child of this object.
		if (CachedTransform.localScale != Vector3.one ||
		    contentView.CachedTransform.localScale != Vector3.one ||
		    contentView.CachedTransform.parent != CachedTransform)
		{
			Debug.LogWarning("DraggableView not configured correctly" + 
			                 gameObject.name + " " + 
			                 CachedTransform.localScale + "  " + 
			                 contentView.CachedTransform.localScale);
		}
		
		_uiItem = GetComponent<tk2dUIItem>();
		_uiItem.OnRelease += OnRelease;
		_uiItem.OnDown += OnDown;
		
		GetCamera();
	}

	/// <summary>
	/// Caches the camera used by GetTouchPosition, preferring Camera.main and falling back to the
	/// first entry of Camera.allCameras.
	/// </summary>
	private void GetCamera()
	{
		if (_camera == null)
		{
			_camera = Camera.main;
			if (_camera == null)
			{
				_camera = Camera.allCameras[0];
			}
		}
	}

	public void OnEnable()
	{
		Autolayout autolayout = contentView.GetComponent<Autolayout>();
		if (autolayout != null)
		{
			autolayout.LayoutUpdated += LayoutUpdated;	
		}
	}

	public void OnDisable()
	{
		// Unsubscribes the handler added in OnEnable so a disabled view gets no layout callbacks.
		if (contentView != null)
		{
			Autolayout autolayout = contentView.GetComponent<Autolayout>();
			if (autolayout != null)
			{
				autolayout.LayoutUpdated -= LayoutUpdated;
			}
		}
	}
	public void LayoutUpdated()
	{
	}

	public void OnDown()
	{
		if (!ShouldHandleTouchEvents())
		{
			return;
		}
	
		// Clearing momentum stops any coasting as soon as the item is pressed, and seeding
		// _lastTouchPos keeps the first drag delta from jumping.
		_isDragging = true;
		_momentum = Vector3.zero;
		_lastTouchPos = GetTouchPosition();
	}

	public void OnRelease()
	{
		// Cleared before the checks so that a release always ends the drag, even if input handling
		// became disallowed during it.
		_isDragging = false;
		if (!ShouldHandleTouchEvents())
		{
			return;
		}

		if (onDragFinished != null)
		{
			onDragFinished();
		}
	}

	/// <param name="axis">-1 for scrolling toward you, 1 for scrolling away, etc.</param>
	public void OnScrollWheelChange(float axis)
	{
		if (!ShouldHandleTouchEvents())
		{
			return;
		}
	
		// Wheel input applies only while the pointer is over this item, found by raycasting
		// through every tk2d UI camera.
		if (IsHoverOver())
		{
			OnScroll(axis);
		}
	}

	private bool IsHoverOver()
	{
		tk2dUIItem[] items = RaycastForAllUIItems(Input.mousePosition);
		if (items == null)
		{
			return false;
		}

		foreach (tk2dUIItem item in items)
		{
			if (item == _uiItem)
			{
				return true;
			}
		}

		return false;
	}
	
	private bool ShouldHandleTouchEvents()
	{
		if (!enabled)
		{
			return false;
		}
		if (!gameObject.activeInHierarchy)
		{
			return false;
		}

		return ShouldMove();
	}

	public bool ShouldMove()
	{
		if (!disableDragIfFits)
		{
			return true;
		}

		return !IsContentContainedByConstraint();
	}

	/// <summary>
	/// A zero offset alone does not mean the content fits, because OffsetToConstrainRectWithinRect
	/// widens the container for oversized content; width and height are compared too, on both axes
	/// whether enabled or not.
	/// </summary>
	private bool IsContentContainedByConstraint()
	{
		if (!IsContentWithinConstraint())
		{
			return false;
		}

		Rect contentRect = ContentRect;
		Rect constraint = ConstraintRect;
		if (contentRect.width > constraint.width)
		{
			return false;
		}
		if (contentRect.height > constraint.height)
		{
			return false;
		}

		return true;
	}

	public void Update()
	{
		// The offset is computed first so that the branches below see this frame's position.
		if (shouldConstrain)
		{
			CalculateConstrainOffset();
		}

		// Priority runs drag, then the frame after a wheel step, then momentum when in bounds,
		// then easing back when out of bounds.
		if (_isDragging)
		{
			OnDrag();
		}
		else if (_isScrolling)
		{
			_isScrolling = false;
		}
		else if (IsContentWithinConstraint())
		{
			ApplyMomentum();
		}
		else if (shouldConstrain)
		{
			Constrain(true);
		}
	}

	public void OnDrag()
	{
		Vector3 newTouchPos = GetTouchPosition();
		Vector3 scrollAmount = newTouchPos - _lastTouchPos;
		_lastTouchPos = newTouchPos;

		const float rubberbanding = 0.3f;

		// resist if you're beyond the constraint
		if (_constraintOffset.x != 0 && 
			Mathf.Sign(_constraintOffset.x) != Mathf.Sign(scrollAmount.x))
		{
			scrollAmount.x = scrollAmount.x * rubberbanding;
		}
		if (_constraintOffset.y != 0 &&
			Mathf.Sign(_constraintOffset.y) != Mathf.Sign(scrollAmount.y))
		{
			scrollAmount.y = scrollAmount.y * rubberbanding;
		}

		ScrollBy(scrollAmount);
		const float blend = 0.8f;
		// Exponential average of the per-frame velocity, 80% old and 20% new: momentum 0 with a
		// 0.1 delta over 0.02 s gives a velocity of 5 and a momentum of 1.
		_momentum = (_momentum * blend) + ((scrollAmount / Time.deltaTime) * (1 - blend));
	}

	/// <param name="scrollAxis">-1 for scrolling toward you, 1 for scrolling away, etc.</param>
	public void OnScroll(float scrollAxis)
	{
		// Each wheel unit is 10 units of vertical travel; it has no effect unless scrollVertical
		// is set.
		Vector3 scrollAmount = new Vector3(0, scrollAxis * 10, 0);
		
		// resist if you're beyond the constraint
		if (_constraintOffset.y != 0 &&
		    Mathf.Sign(_constraintOffset.y) != Mathf.Sign(scrollAmount.y))
		{
			scrollAmount.y = scrollAmount.y * 0.3f;
		}

		ScrollBy(scrollAmount);

		_isScrolling = true;
		const float blend = 0.8f;
		_momentum = (_momentum * blend) + ((scrollAmount / Time.deltaTime) * (1 - blend));
	}

	private void CalculateConstrainOffset()
	{
		_constraintOffset = OffsetToConstrainRectWithinRect(ContentRect, ConstraintRect);
	}

	/// <summary>
	/// Returns the shift needed on each enabled axis. Oversized content widens the container copy
	/// by the excess on both sides, so any position that still covers the original container gives
	/// zero. Container 0..10 with content width 14 becomes -4..14; content at 1..15 gives -1.
	/// </summary>
	public Vector3 OffsetToConstrainRectWithinRect(Rect constrained, Rect container)
	{
		Vector3 constraintOffset = Vector3.zero;
		
		// horizontal
		if (scrollHorizontal)
		{
			if (constrained.width > container.width)
			{
				float extraUncovered = constrained.width - container.width;
				container.xMin -= extraUncovered;
				container.xMax += extraUncovered;
			}
			
			// left offset
			if (constrained.xMin < container.xMin)
			{
				constraintOffset.x += (container.xMin - constrained.xMin);
			}
			// right offset
			if (constrained.xMax > container.xMax)
			{
				constraintOffset.x -= (constrained.xMax - container.xMax);
			}
		}
		
		// vertical
		if (scrollVertical)
		{
			if (constrained.height > container.height)
			{
				float extraUncovered = constrained.height - container.height;
				container.yMin -= extraUncovered;
				container.yMax += extraUncovered;
			}
			
			// bottom offset
			if (constrained.yMin < container.yMin)
			{
				constraintOffset.y += (container.yMin - constrained.yMin);
			}
			// top offset
			if (constrained.yMax > container.yMax)
			{
				constraintOffset.y -= (constrained.yMax - container.yMax);
			}
		}
		
		return constraintOffset;
	}

	private Vector3 GetTouchPosition()
	{
		return _camera.ScreenToWorldPoint(_uiItem.Touch.position);
	} 
	
	private void ApplyMomentum()
	{
		// Momentum under 2 units per second is zeroed so that coasting ends instead of decaying
		// forever.
		if (_momentum.magnitude < 2)
		{
			_momentum = Vector3.zero;
			return;
		}

		_momentum *= Mathf.Pow(momentumDampening, Time.deltaTime);

		ScrollBy(_momentum * Time.deltaTime);
	}

	private void Constrain(bool animated)
	{
		// Momentum is cleared so that coasting does not fight the return into bounds.
		_momentum = Vector3.zero;
		Vector3 scrollAmount = _constraintOffset;
		if (animated)
		{
			// Offsets over 2 units close at 100 + 10 × distance per second, capped to avoid
			// overshoot: offset 20 at 0.02 s moves 6; offset 3 at 0.1 s would move 13, so it is
			// capped to 3. Smaller offsets snap at once.
			float magnitude = scrollAmount.magnitude;
			if (magnitude > 2)
			{
				float velocity = 100 + (magnitude * 10);
				scrollAmount = scrollAmount.normalized * (velocity * Time.deltaTime);
				if (scrollAmount.magnitude > magnitude)
				{
					scrollAmount *= magnitude / scrollAmount.magnitude;
				}
			}
				
		}
		ScrollBy(scrollAmount);
	}

	private bool IsContentWithinConstraint()
	{
		// Unity's Vector3 equality tolerates tiny float error, so near-zero offsets count as
		// within bounds.
		return _constraintOffset == Vector3.zero;
	}

	private void ScrollBy(Vector3 scrollAmount)
	{
		ScrollPosition = contentView.CachedTransform.position + scrollAmount;
	}

	/// <summary>
	/// x and y run from 0 to 1 (Lerp clamps them) and map onto local positions from -half to +half
	/// of the uncovered extent: content height 30 in a constraint of 10 with y = 1 gives local y
	/// 10. Content that fits gives 0 on that axis.
	/// </summary>
	public void ScrollToPosition(float x, float y)
	{
		Rect rect = ContentRect;
		float xUncovered = 0;
		float yUncovered = 0;
		if (scrollHorizontal && rect.width > constraintSize.x)
		{
			xUncovered = (rect.width - constraintSize.x);
		}
		if (scrollVertical && rect.height > constraintSize.y)
		{
			yUncovered = (rect.height - constraintSize.y);
		}
		
		Vector3 position = contentView.CachedTransform.localPosition;
		if (scrollHorizontal)
		{
			position.x = Mathf.Lerp(-0.5f, 0.5f, x) * xUncovered;
		}
		if (scrollVertical)
		{
			position.y = Mathf.Lerp(-0.5f, 0.5f, y) * yUncovered;
		}
		contentView.CachedTransform.localPosition = position;
	}

	
	// Emulating a tk2d private method.
	private tk2dUIItem[] RaycastForAllUIItems(Vector2 screenPos)
	{
		// Returns null when no UI camera is registered, otherwise every hit's tk2dUIItem from 3D
		// rays spanning the clip range or from 2D point overlaps; entries are null for colliders
		// without one.
		int allCameraCount = tk2dUIManager.allCameras.Count;
		var itemList = new System.Collections.Generic.List<tk2dUIItem>();
		for (int i = 0; i < allCameraCount; ++i)
		{
			tk2dUICamera cam = tk2dUIManager.allCameras[i];
			if (cam.RaycastType == tk2dUICamera.tk2dRaycastType.Physics3D)
			{
				Ray ray = cam.HostCamera.ScreenPointToRay(screenPos);
				RaycastHit[] hits = Physics.RaycastAll(ray, cam.HostCamera.farClipPlane - cam.HostCamera.nearClipPlane, cam.FilteredMask);
				if (hits != null)
				{
					foreach (RaycastHit hit in hits)
					{
						itemList.Add(hit.collider.GetComponent<tk2dUIItem>());
					}
				}
			}
			else if (cam.RaycastType == tk2dUICamera.tk2dRaycastType.Physics2D)
			{
				Vector2 worldPos = cam.HostCamera.ScreenToWorldPoint(screenPos);
				Collider2D[] raycastHit = Physics2D.OverlapPointAll(worldPos, cam.FilteredMask);
				if (raycastHit != null)
				{
					foreach (Collider2D hit in raycastHit)
					{
						itemList.Add(hit.GetComponent<tk2dUIItem>());
					}
				}
			}
		}
		return allCameraCount > 0 ? itemList.ToArray() : null;
	}

}
