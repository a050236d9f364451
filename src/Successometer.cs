/*
 * Shows a single on-screen activity indicator: a label over a sized background plus one of three
 * state sprites for loading, success and failure, with timeout reusing the failure sprite. The
 * public Show, Hide and ...AndHide overloads all funnel into ShowActivity and HideActivity, which
 * share _cachedState, isVisible, _isAnimating and _timeShown. Showing fades in and scales up from
 * half size through a Go tween. Hiding waits until the indicator has been up for at least
 * _minShowTime, then for an optional delay, and then fades out. Update forces a timed-out hide
 * after 25 seconds on screen, and Squelch stops anything from showing.
 */
using UnityEngine;

public class Successometer : BehaviourBase {
	
	#region State enum
	
	public enum State {
		Chillin,
		Success,
		Failure,
		TimedOut,
		None
	}
	
	#endregion
	
	#region Instance Management
	
	/// <summary>
	/// Set in Awake and cleared in OnDestroy, so it is null before the first instance wakes and
	/// after it is destroyed.
	/// </summary>
	public static Successometer Instance;

	#endregion
	
	#region Serialized Properties
	
	public Label label;
	public tk2dSlicedSprite BackgroundSprite;
	public AlphaGroup ChillinSprite;
	public AlphaGroup SuccessSprite;
	public AlphaGroup FailureSprite;
	public Transform successometerTransform;

	/// <summary>
	/// Last state applied; it selects CurrentSprite and is what HideActivity falls back to when
	/// asked for State.None.
	/// </summary>
	private State _cachedState;
	
	#endregion
	
	#region Private Properties
	
	private AlphaGroup CurrentSprite {
		get {
			// None has no sprite of its own and falls back to SuccessSprite; TimedOut shares
			// FailureSprite with Failure.
			switch (_cachedState)
			{
				case State.Chillin:
					return ChillinSprite;
				case State.Failure:
				case State.TimedOut:
					return FailureSprite;
				case State.Success:
					return SuccessSprite;
			}
			return SuccessSprite;
		}
	}
	
	public GameObject ColliderBlocker;
	
	#endregion
	
	#region Cached GameObjects
	
	private GameObject _labelGameObject;
	private GameObject _backgroundSpriteGameObject;
	private GameObject _chillinSpriteGameObject;
	private GameObject _successSpriteGameObject;
	private GameObject _failureSpriteGameObject;
	
	#endregion
	
	#region Public Properties
	
	public ViewFrame ViewFrame;
	public bool isVisible;
	
	#endregion
	
	#region Private Propeties
	
	float _spinnerSpeed;
	float _timeShown;
	private bool _isSquelched;
	
	private bool _isAnimating;
	private float _animationTime = 0.150f;
	private float _alpha = 0;
	private float _minShowTime = 0.5f;
	
	private string _chillinText = "Loading...";
	private string _successText = "Success";
	private string _failureText = "Failed";
	private string _timedOutText = "Timed Out";
	
	#endregion
	
	#region MonoBehaviour Callbacks
	
	public void Awake ()
	{
		Instance = this;
		// GameObjects are cached once here so SetSpritesActive can toggle them directly.
		_labelGameObject = label.gameObject;
		_backgroundSpriteGameObject = BackgroundSprite.gameObject;
		_chillinSpriteGameObject = ChillinSprite.gameObject;
		_successSpriteGameObject = SuccessSprite.gameObject;
		_failureSpriteGameObject = FailureSprite.gameObject;
	}
	
	private float _scale = 1;
	/// <summary>
	/// The show and hide tweens drive Alpha and Scale by property name, so both must stay public
	/// properties with these names. The setter reaches only the sprite for the cached state; the
	/// other state sprites keep whatever alpha they last had.
	/// </summary>
	public float Alpha {
		get { return _alpha; }
		set {
			_alpha = value;
			BackgroundSprite.alpha = _alpha;
			CurrentSprite.Alpha = _alpha;
			label.Alpha = _alpha;
		}
	}
	
	public float Scale {
		get { return _scale; }
		set {
			_scale = value;
			var vector = new Vector3(_scale, _scale, 1);
			successometerTransform.localScale = vector;
		}
	}
	
	public void Start ()
	{
		// Starts hidden with every state sprite at alpha zero, because the Alpha setter alone
		// would clear only the current one.
		SetSpritesActive(false, State.None);
		Alpha = 0;
		ChangeAlphaToAllStateSprites(0);
		
		BoxCollider2D colliderBlockerSprite = ColliderBlocker.GetComponent<BoxCollider2D>();
		// The offset is added rather than assigned, so the blocker's collider ends up 44 units
		// lower than authored.
		colliderBlockerSprite.offset += new Vector2(0, -44);
	}
	
	public void OnDestroy()
	{
		Instance = null;
	}
	
	public void Squelch(bool squelch)
	{
		// While squelched, ShowActivity returns at once and any hide runs without animation;
		// turning squelch on also hides immediately.
		_isSquelched = squelch;
		if (squelch) {
			Hide(false);
		}
	}
	
	#endregion
	
	#region Publis Methods
	
	public void Show()
	{
		ShowActivity(State.Chillin, string.Empty, false);
	}
	
	public void Show(string text)
	{
		ShowActivity(State.Chillin, text, true);
	}
	
	public void Show(State state)
	{
		ShowActivity(state, string.Empty, false);
	}
	
	public void Show(State state, string text)
	{
		ShowActivity(state, text, true);
	}
	
	public void Hide(bool animated)
	{
		HideActivity(State.None, string.Empty, false, 0, animated);
	}
	
	public void Hide()
	{
		HideActivity(State.None, string.Empty, false, 0, true);
	}
	
	public void Hide(float delay)
	{
		HideActivity(State.None, string.Empty, false, delay, true);
	}
	
	public void Hide(State state, float delay)
	{
		HideActivity(state, string.Empty, false, delay, true);
	}
	
	public void Hide(State state, string text, float delay)
	{
		HideActivity(state, text, true, delay, true);
	}
	
	public void ShowAndHide(float time)
	{
		ShowAndHide(time, State.Chillin);
	}
	
	public void ShowAndHide(float time, State state)
	{
		Show(state);
		// Hide runs after time seconds with State.None, so the indicator fades out without
		// changing its state or text.
		DelayedLambda(time, () => Hide());
	}
	
	public void ShowAndHide(float time, string text)
	{
		ShowAndHide(time, State.Chillin, text);
	}
	
	public void ShowAndHide(float time, State state, string text)
	{
		Show(state, text);
		DelayedLambda(time, () => Hide());
	}
	
	public void SucceedAndHide()
	{
		SucceedAndHide(_successText);
	}
	
	public void SucceedAndHide(string text)
	{
		// Switches to Success with the given text, holds it for two seconds, then fades out; does
		// nothing if the indicator is not visible.
		Hide(State.Success, text, 2f);
	}
	
	public void FailAndHide()
	{
		FailAndHide(_failureText);
	}
	
	public void FailAndHide(string text)
	{
		Hide(State.Failure, text, 2f);
	}
	
	public void TimeoutAndHide()
	{
		TimeoutAndHide(_timedOutText);
	}
	
	public void TimeoutAndHide(string text)
	{
		Hide(State.TimedOut, text, 2f);
	}
	
	#endregion
	
	#region Private Methods
	
	// Show Successometer
	private void ShowActivity(State state, string text, bool overrideText)
	{
		if(_isSquelched) return;
		
		// Cleared only when a tween completes, so Update's timeout does not count while an
		// animation is in progress.
		_isAnimating = true;
		
		if( !ColliderBlocker.activeSelf)
			ColliderBlocker.SetActive(true);
		
		string newText = string.Empty;
		
		// Activities are always visible
		SetSpritesActive(true, state);
		// Set the text
		if(state == State.Chillin)
		{
			newText = _chillinText;
		}
		else if(state == State.Failure || state == State.TimedOut)
		{
			if(state == State.Failure)
				newText = _failureText;
			else
				newText = _timedOutText;
		}
		else
		{
			newText = _successText;
		}
		
		_cachedState = state;
		
		if(overrideText)
			newText = text;
		
		label.text = newText;
		
		Vector2 bounds = label.PredictSize(newText);

		// If we're already visible, don't mess with the size or trigger animations
		if(isVisible)
		{
			// An indicator that is already up only gets its new state and text; its size and
			// _timeShown, which drives the 25-second timeout, are left as they were.
			return;
		}
		
		isVisible = true;
		
		// Width is text width plus 15 with a floor of 110. Height is 95 for text up to 30 high and
		// 115 otherwise. A 60x20 label gives 110x95; a 200x40 label gives 215x115.
		float xMax = bounds.x + 15f;
		xMax = Mathf.Max(xMax, 110);

		float yMax = bounds.y <= 30f ?
			95 :
				115;
			
		BackgroundSprite.dimensions = new Vector2(xMax, yMax);
		ViewFrame.Size = new Vector2(xMax, ViewFrame.Size.y);
		
		_timeShown = Time.time;
		
		// Starts transparent at half size so the tween grows it to full size over 0.15 seconds.
		Alpha = 0;
		Scale = .5f;
		Go.to(
		this, 
		_animationTime,
		new GoTweenConfig()
		.floatProp("Alpha", 1)
		.floatProp("Scale", 1)
		.setEaseType(GoEaseType.CubicOut)
		.onComplete(c =>
		            {
			_isAnimating = false;
		}
		           )
		);
	}
	
	// Hide Successometer
	private void HideActivity(State state, string text, bool overrideText, float delay, bool animated)
	{
		// Hiding something not shown only makes sure the collider blocker is off.
		if(!isVisible) {
			if (ColliderBlocker.activeSelf) {
				// failsafe, just in case
				ColliderBlocker.SetActive(false);
			}
			
			return;
		}
		
		if(_isSquelched)
		{
			animated = false;
		}
		
		if(animated)
		{
			// Enforces the minimum display time: if it was shown at 10.0 and hidden at 10.2, the
			// hide is retried 0.3 seconds later with the same arguments.
			var timesince = Time.time - _timeShown;
			if(timesince < _minShowTime)
			{
				DelayedLambda(_minShowTime - timesince, ()=>{HideActivity(state, text, overrideText, delay, true);});
				return;
			}
		}
		
		_isAnimating = true;
		
		if(state == State.None)
		{
			// None keeps the current state; since it then equals _cachedState, none of the text
			// branches below change the label.
			state = _cachedState;
		}
		
		// Activities are always visible
		SetSpritesActive(true, state);
		
		if(overrideText)
		{
			// Resized only when new text is given, using the same rule as ShowActivity.
			Vector2 bounds = label.PredictSize(text);

			float xMax = bounds.x + 15f;
			xMax = Mathf.Max(xMax, 110);

			float yMax = bounds.y <= 30f ?
				95 :
					115;


			BackgroundSprite.dimensions = new Vector2(xMax, yMax);
			ViewFrame.Size = new Vector2(xMax, ViewFrame.Size.y);
		}
		
		if(state == State.Chillin)
		{
			// Text is replaced only on a real state change; hiding with the same state leaves the
			// label as it was, even when new text is passed.
			if(_cachedState != State.Chillin)
			{
				if(overrideText)
					label.text = text;
			}
		}
		else if(state == State.Failure)
		{
			if(_cachedState != State.Failure)
			{
				label.text = overrideText ?
					text  :
						_failureText;
			}
		}
		else if(state == State.TimedOut)
		{
			if(_cachedState != State.TimedOut)
			{
				label.text = overrideText ?
					text  :
						_timedOutText;
			}
		}
		else if(state == State.Success)
		{
			if(_cachedState != State.Success)
			{
				label.text = overrideText ?
					text  :
						_successText;
			}
		}
		
		_cachedState = state;
		
		// The state sprite may have just changed, and the new one can still be at the zero alpha
		// set in Start, so it is made opaque while the label shows.
		if(label.Alpha > 0) CurrentSprite.Alpha = 1f;
		
		// isVisible stays true until the fade-out finishes, so a Show during this delay only
		// updates state and text and does not animate again.
		DelayedLambda(delay, ()=>{
			if(animated)
			{
				Go.to(
				this, 
				_animationTime,
				new GoTweenConfig()
				.floatProp("Alpha", 0)
				.floatProp("Scale", 0.5f)
				.setEaseType(GoEaseType.CubicIn)
				.onComplete(c =>
				            {
					SetSpritesActive(false, state);
					isVisible = false;
					_isAnimating = false;
				}
				           )
				);
			}
			else
			{
				Alpha = 0;
				SetSpritesActive(false, state);
				isVisible = false;
				_isAnimating = false;
			}
			
			if (ColliderBlocker.activeSelf) {
				// failsafe, just in case
				ColliderBlocker.SetActive(false);
			}
		}
		           );
	}
	
	#endregion
	
	#region Updates
	
	public void Update()
	{
		if(isVisible && !_isAnimating)
		{
			var timeShown = Time.time - _timeShown;
			// Anything left up more than 25 seconds after it was first shown becomes a TimedOut
			// hide, which fades out two seconds later.
			if(timeShown > 25)
			{
				TimeoutAndHide();
			}
		}
	}
	
	#endregion
	
	#region Internal Methods 
	
	/// <summary>
	/// Label and background follow active. Among the state sprites, only the one matching state can
	/// be on, so State.None turns all three off.
	/// </summary>
	private void SetSpritesActive(bool active, State state) {
		_labelGameObject.SetActive(active);
		_backgroundSpriteGameObject.SetActive(active);
		
		if (state == State.Chillin) {
			_chillinSpriteGameObject.SetActive(active);
		} else {
			_chillinSpriteGameObject.SetActive(false);
		}
		
		if (state == State.Success) {
			_successSpriteGameObject.SetActive(active);
		} else {
			_successSpriteGameObject.SetActive(false);
		}
		
		if (state == State.Failure || state == State.TimedOut) {
			_failureSpriteGameObject.SetActive(active);
		} else {
			_failureSpriteGameObject.SetActive(false);
		}
	}
	
	private void ChangeAlphaToAllStateSprites(float alpha) {
		ChillinSprite.Alpha 	= alpha;
		SuccessSprite.Alpha 	= alpha;
		FailureSprite.Alpha 	= alpha;
	}
	
	#endregion
}
