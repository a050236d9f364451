/*
 * Shows a sprite for the current match variant and win score, picking the blitz or classic sprite
 * and building its sprite name from the two strings. Layout records the resting position and
 * places the hidden position to the right by the frame width plus 15 units. Layout runs after
 * Autolayout completes if that component exists, otherwise in Start. After setup or Remove, the
 * first display snaps the view off-screen and slides it in 0.3 seconds later, while later updates
 * only swap sprites. In blitz mode the view sits 7 units higher on the local player's turn.
 */
using System;

using UnityEngine;

public class MatchTypeView : BehaviourBase
{
	public tk2dSprite classicMatchTypeSprite;
	public tk2dSprite blitzMatchTypeSprite;
	public string MatchVariantString;
	public string WinScoreString;
	private tk2dSprite _activeMatchTypeSprite;
	private Autolayout _autolayout;
	/// <summary>
	/// Set when Autolayout reports completion, so Start doesn't rerun Layout a second time.
	/// </summary>
	private bool _autolayoutRan;
	private bool _isBlitzMode;
	public Vector3 _matchTypeShowPos;
	public Vector3 _matchTypeHiddenPos;
	private bool _isAnimating;
	private bool _shouldAnimate = true;

	private void Awake()
	{
		classicMatchTypeSprite.gameObject.SetActive(false);
		blitzMatchTypeSprite.gameObject.SetActive(false);
		_autolayout = gameObject.GetComponent<Autolayout>();
		
		if (_autolayout != null)
		{
			_autolayout.LayoutComplete += AutolayoutComplete;
		}
	}
	
	public void Start()
	{
		if (!_autolayoutRan)
		{
			Layout();
		}
	}

	public bool IsBlitzMode 
	{
		get { return _isBlitzMode; }
		set { 
			// Assigning the same value returns early, so no sprite refresh or animation is
			// triggered.
			if (value == _isBlitzMode)
			{
				return;
			}
			
			_isBlitzMode = value;
			UpdateDisplay();
		}
	}
	
	private void AutolayoutComplete()
	{
		_autolayoutRan = true;
		Layout();
	}
	
	private void Layout()
	{
		_matchTypeShowPos = this.transform.localPosition;
		// Needs a ViewFrame on the same object; e.g. a resting x of 100 with a frame width of 80
		// gives a hidden x of 195.
		Vector3 padding = new Vector3(this.transform.GetComponent<ViewFrame>().Size.x, 0, 0);
		Vector3 edge = new Vector3(15, 0, 0);
		_matchTypeHiddenPos = _matchTypeShowPos + padding + edge;
	}
	
	public void SetupWithMatchTypeAndWinScore(string matchType, string winScore)
	{
		MatchVariantString = matchType;
		WinScoreString = winScore;
		UpdateDisplay();
	}
	
	private void UpdateDisplay()
	{
		// Nothing is shown until both strings are set. Since Remove empties them, later
		// IsBlitzMode changes only store the flag until setup is called again.
		if (string.IsNullOrEmpty(this.MatchVariantString) || string.IsNullOrEmpty(this.WinScoreString))
		{
			return;
		}
		
		_activeMatchTypeSprite = _isBlitzMode == true ? blitzMatchTypeSprite : classicMatchTypeSprite;
		string spriteName = CreateSpriteNameForVariantAndWinScore();
		
		if (!_activeMatchTypeSprite.spriteName.Equals(spriteName))
		{
			_activeMatchTypeSprite.spriteName = spriteName;
		}

		if (_shouldAnimate)
		{
			this.transform.localPosition = _matchTypeHiddenPos;
			classicMatchTypeSprite.gameObject.SetActive(!_isBlitzMode);
			blitzMatchTypeSprite.gameObject.SetActive(_isBlitzMode);
			// The slide-in is deferred 0.3 seconds through a shared coroutine helper.
			// _shouldAnimate stays true until that slide finishes, and AnimateIn's _isAnimating
			// check drops calls made while a slide is running.
			AutoInstantiatingSingleton<CoroutineProxy>.Instance.DelayedLambda(0.3f, () => AnimateIn());
		}
		else
		{
			classicMatchTypeSprite.gameObject.SetActive(!_isBlitzMode);
			blitzMatchTypeSprite.gameObject.SetActive(_isBlitzMode);
		}
	}
	
	public void MoveForBlitzPlayerTurn(bool isPlayer)
	{
		// Only y changes, with x and z kept at their current values; the local player's turn
		// raises the view 7 units above its resting height.
		Vector3 endPos = isPlayer == true ? new Vector3 (this.transform.localPosition.x, _matchTypeShowPos.y + 7f, this.transform.localPosition.z) : new Vector3(this.transform.localPosition.x, _matchTypeShowPos.y, this.transform.localPosition.z);
		Go.to(this.transform, 0.25f, new GoTweenConfig().
		localPosition(endPos).setEaseType(GoEaseType.CubicInOut));
	}

	public void AnimateIn()
	{
		if (_isAnimating) return;

		_isAnimating = true;
		int offset = 0;

		if (_isBlitzMode)
		{
			// In blitz mode the current match is read as a multiplayer match to decide whether the
			// slide starts and ends 7 units higher.
			MultiplayerMatch multiplayerMatch = GameController.Instance.Match as MultiplayerMatch;
			bool isPlayersTurn = multiplayerMatch.isLocalParticipantsTurn;
			offset = isPlayersTurn == true ? 7 : 0;
		}

		this.transform.localPosition = new Vector3(_matchTypeHiddenPos.x, _matchTypeHiddenPos.y + offset, _matchTypeHiddenPos.z);
		Vector3 endPos = new Vector3(_matchTypeShowPos.x, _matchTypeShowPos.y + offset, _matchTypeShowPos.z);

		Go.to(this.transform, 0.3f, new GoTweenConfig().localPosition(endPos).setEaseType(GoEaseType.SineOut).onComplete(
			(AbstractGoTween c) =>
			{
				_isAnimating = false;
				// Clearing _shouldAnimate makes later UpdateDisplay calls swap sprites in place
				// until Remove sets it again.
				_shouldAnimate = false;
			}));
	}

	public void Remove()
	{
		MatchVariantString = string.Empty;
		WinScoreString = string.Empty;
		this.transform.localPosition = _matchTypeHiddenPos;
		blitzMatchTypeSprite.gameObject.SetActive(false);
		classicMatchTypeSprite.gameObject.SetActive(false);
		_shouldAnimate = true;
	}

	private string CreateSpriteNameForVariantAndWinScore()
	{
		// For variant V and win score S, blitz yields "matchType-blitz-V-S" and classic yields
		// "matchType-V-S".
		string spriteName = _isBlitzMode == true ?
			string.Format("matchType-blitz-{0}-{1}", MatchVariantString, WinScoreString):
			string.Format("matchType-{0}-{1}", MatchVariantString, WinScoreString);
		return spriteName;
	}
}
