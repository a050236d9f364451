/*
 * Lays out the local player's bones in a horizontally scrollable row. UpdateWithGameData rebuilds
 * the bone view list and reclamps the scroll. A touch-down starts a drag; each frame Update either
 * applies the touch delta to the scroll or decays leftover momentum, and every movement recomputes
 * all placements. Bones beyond the visible width are squeezed toward the edge, shrunk and pushed
 * back in depth rather than scrolling off. The width can shrink by one bone spacing to make room
 * for a reveal button.
 */
using UnityEngine;

/// <summary>
/// Maintain the player's hand of bones.
/// </summary>
public class PlayerHand : BehaviourBase
{	
	private System.Collections.Generic.List<BoneView> _boneViews;
	
	// Scroll interaction
	private bool _isDragging;
	public float momentumDampening = 0.3f;
	private Camera _camera;
	private tk2dUIItem _uiItem;
	private float _lastTouchX;
	private float _momentum;
	
	/// <summary>
	/// Shifts every bone left by this amount; it is half a spacing while the hand is narrowed and
	/// zero otherwise.
	/// </summary>
	private float _leftOffset;
	
	// Scroll position logic
	private float _width;
	private float BoneSpacing {
		get { return GameLayout.GoodGuyDeckXSpacing; }
	}
	
	private float MaxScrollPosition {
		// e.g. 10 bones at spacing 40 with a width of 300 gives 400 - 340 = 60; a hand that fits
		// gives 0, so it can't scroll.
		get { return Mathf.Max(0f, _boneViews.Count * BoneSpacing - (_width + BoneSpacing)); }
	}
	
	/// <summary>
	/// Keeps its default of 0 here, so scrolling can't go before the first bone.
	/// </summary>
	private float _minScrollPosition;
	
	private float _scrollPosition;
	private float ScrollPosition {
		get { return _scrollPosition; }
		set {
			// Every write, including momentum and drag updates, is clamped to the valid range.
			_scrollPosition = Mathf.Clamp(value, _minScrollPosition, MaxScrollPosition);
		}
	}

	public void Awake()
	{
		_boneViews = new System.Collections.Generic.List<BoneView>();
		
		// Event handling.
		_uiItem = GetComponent<tk2dUIItem>();
		_uiItem.OnRelease += OnRelease;
		_uiItem.OnDown += OnDown;
		GetCamera();
	}

	public void Start()
	{
		// Leaves the hand 60 units narrower than the screen, centred on it.
		this._width = ScreenManager.instance.screenSize.x - 60f;
	}
	
	public bool Contains(BoneView boneView)
	{
		return _boneViews.Contains(boneView);
	}
	
	public void UpdateWithGameData(GameData gameData)
	{
		// Clearing first means null game data leaves an empty hand.
		_boneViews.Clear();
		
		if (gameData != null)
		{
			for (int i = 0; i < gameData.GoodGuy.Bones.Count; i++)
			{
				Bone bone = gameData.GoodGuy.Bones[i];
				BoneView boneView = BoneViews.instance.BoneViewForBone(bone);
				_boneViews.Add(boneView);
			}
		}

		// Reassigning the scroll position reclamps it against the new bone count.
		ResetScroll();
	}
	
	public BoneView.PlacementInfo PlacementForBoneViewAtIndex(int i)
	{
		// Position relative to center of the screen.
		float x = -(_width / 2f) + i * BoneSpacing + -ScrollPosition;

		// Vertical position, depth, and scale.
		float y = GameLayout.GoodGuyDeckY;
		float depth = BoneView.DepthOrder.PlayerBone;
		float scale = GameLayout.BoneViewScale.GoodGuyHand;

		// Smoothly constrain x position after it fully leaves screen width..
		float halfWidth = _width / 2f;
		// e.g. width 300, spacing 40: half width is 150, and a bone at x = 190 has deltaX 40,
		// range 120, normalized 1/3 and interp about 0.577. It is drawn at about 161.5 with scale
		// times about 0.77 and depth plus 5.
		float deltaX = Mathf.Abs(x) - halfWidth;
		if (deltaX > 0f)
		{
			// Range over which to constrain.
			float constrainRange = 3f * BoneSpacing;
			
			// Clamp, normalize to 0-1 range.
			deltaX = Mathf.Clamp(deltaX, 0f, constrainRange);
			float normDX = deltaX / constrainRange;
			
			// A square root motion worked well here: fast initial motion, slow finish.
			float interp = Mathf.Sqrt(normDX);
			
			// Once deltaX reaches three spacings, the bone sits half a spacing past the edge and
			// goes no further.
			x = Mathf.Sign(x) * (halfWidth + Mathf.Lerp(0f, BoneSpacing / 2f, interp));
			
			// Update depth and scale.
			depth += 5f * deltaX / BoneSpacing;
			scale *= Mathf.Lerp(1f, 0.6f, interp);
		}

		// The offset is applied after the edge squeeze, so the squeeze is computed on unshifted
		// positions.
		x -= _leftOffset;

		return new BoneView.PlacementInfo {
			position = new Vector3(x, y, 0f),
			depth = depth,
			scale = scale
		};
	}
	
	/// <summary>
	/// Scrolls just enough that bone i's unsqueezed x lands on the nearest edge, leaving bones
	/// already in view unchanged. The result is clamped, and no relayout happens here.
	/// </summary>
	public void SetScrollPositionToSeeBoneViewAtPosition(int i)
	{
		// Position relative to center of the screen.
		float x = -(_width / 2f) + i * BoneSpacing + -ScrollPosition;
		float halfWidth = _width / 2f;
		float deltaX = Mathf.Abs(x) - halfWidth;
		
		if (deltaX > 0f)
		{
			ScrollPosition += Mathf.Sign(x) * deltaX;
		}
	}
		
	public void OnDown()
	{
		if (!ShouldHandleTouchEvents()) {
			return;
		}
		
		// Start dragging the hand.
		_isDragging = true;
		_momentum = 0f;
		// Sets the baseline for the first drag delta so the hand doesn't jump on the first frame.
		_lastTouchX = GetTouchPosition().x;
	}
	
	public void OnRelease()
	{
		// Stop dragging.
		_isDragging = false;
	}
	
	public void OnDisable()
	{
		_isDragging = false;
		_momentum = 0f;
	}
	
	public void Update()
	{
		if (_isDragging)
		{
			OnDrag();
		}
		else
		{
			ApplyMomentum();
		}
	}
	
	public void OnDrag()
	{
		// Get the X touch and difference since last touch.
		float touchX = GetTouchPosition().x;
		// A finger moving left gives a positive delta, which raises the scroll position and moves
		// the bones left.
		float deltaX = _lastTouchX - touchX;
		_lastTouchX = touchX;
		
		// Move the bones.
		// Adjust inertia.
		ScrollPosition += deltaX;
		Layout ();
		// Keeps a running velocity in units per second, weighting 90% the old value and 10% this
		// frame's speed.
		_momentum = _momentum * 0.9f + (deltaX / Time.deltaTime) * (0.1f);
	}
	
	private void ResetScroll()
	{
		// Relayout.
		ScrollPosition = ScrollPosition;
	}
	
	private bool ShouldHandleTouchEvents()
	{
		if (!enabled) {
			return false;
		}
		
		if (!gameObject.activeInHierarchy) {
			return false;
		}
		
		return true;
	}
	
	private Vector3 GetTouchPosition()
	{
		return _camera.ScreenToWorldPoint(_uiItem.Touch.position);
	}
	
	private void ApplyMomentum()
	{
		// Below 10 units per second momentum snaps to zero. Above that it is multiplied by
		// dampening raised to deltaTime, so with 0.3 it falls to 30% per second whatever the frame
		// rate.
		if (Mathf.Abs(_momentum) < 10f) {
			_momentum = 0f;
			return;
		}
		
		// Apply dampening.
		_momentum *= Mathf.Pow(momentumDampening, Time.deltaTime);
		
		// Stop at the ends.
		float newScrollPosition = ScrollPosition + _momentum * Time.deltaTime;
		// Hitting either end kills momentum, and the clamped setter pins the position at that end.
		if (newScrollPosition > MaxScrollPosition || newScrollPosition < _minScrollPosition) {
			_momentum = 0f;
		}
		
		ScrollPosition = newScrollPosition;
		Layout();
	}
	
	private void Layout()
	{
		for (int i = 0; i < _boneViews.Count; i++)
		{
			BoneView boneView = _boneViews[i];
			boneView.UpdateWithPlacement(PlacementForBoneViewAtIndex(i));
		}
	}
	
	public void LayoutAnimated()
	{
		for (int i = 0; i < _boneViews.Count; i++)
		{
			BoneView boneView = _boneViews[i];
			// Each bone tweens to its new placement over 0.4 seconds in its own coroutine.
			StartCoroutine(boneView.Animate(PlacementForBoneViewAtIndex(i), 0.4f));
		}
	}
	
	public void ResizeForCTARevealButton(bool makeSmaller)
	{
		float screenSize = ScreenManager.instance.screenSize.x - 60f; //Default width
		
		if (makeSmaller)
		{
			// The left edge stays put while the right edge moves in by one spacing, because the
			// width shrinks by a spacing and the offset shifts by half.
			this._width = screenSize - BoneSpacing;
			this._leftOffset = BoneSpacing / 2f;
			LayoutAnimated();
		}
		else
		{
			this._width = screenSize;
			this._leftOffset = 0f;
			Layout();
		}
	}

	/// <summary>
	/// Lists each bone view's key followed by ", ".
	/// </summary>
	private string ToString()
	{
		var sb = new System.Text.StringBuilder();
		foreach (BoneView boneView in _boneViews) {
			sb.AppendFormat("{0}, ", boneView.Key);
		}
		return sb.ToString();
	}

	#region controls
	private void GetCamera()
	{
		// Guess the main camera.
		if (_camera == null)
		{
			// Falls back to the first enabled camera when no camera is tagged main.
			_camera = Camera.main;
			if (_camera == null)
			{
				_camera = Camera.allCameras[0];
			}
		}
	}
	#endregion
}
