/*
 * Lays out a hand in one or two centered rows and builds a GoTweenFlow that moves each bone into
 * place, staggered by index; the caller plays the flow. The constructor works out the layout once
 * from the screen width and bone count. ColumnAndRow maps an index to a 1-based column and row,
 * and Delay gives each bone's start time. AnimateOpponent builds the rows downward from the
 * OpponentReveal marker, starting from the nubbin spots. AnimatePlayer builds them upward from the
 * PlayerReveal marker.
 */
using UnityEngine;

public class HandToRevealAnimation
{
	float _bonePadding = 10;
	float _maxScale = 1;
	GameView _gameView;
	BoneList _bones;
	int _count;
	int _rows;
	int _cols;
	float _scale;
	float _scaledWidth;
	float _scaledPadding;
	float _maxRowWidth;
	float _rowXPosition;
	float _startDelay;
	float _timePerBone;

	public HandToRevealAnimation(GameView gameView, BoneList bones, float startDelay, float timePerBone) {
		_gameView = gameView;
		_bones = bones;

		_count = _bones.Count;
		// More than 8 bones use two rows. For example, 11 bones give 2 rows of ceil(5.5) = 6
		// columns, while 8 bones give 1 row of 8.
		_rows = _count > 8 ? 2 : 1;
		_cols = _count > 8 ? Mathf.CeilToInt(_count / 2f) : _count;

		var width = ScreenManager.instance.screenSize.x;
		float boneWidth = GameLayout.ScaledBoneWidth(GameLayout.BoneViewScale.GoodGuyHand);
		var pureBonePaddedWidth = boneWidth + _bonePadding;

		// Leaves room for two extra bone slots; for example, a width of 1200 with 6 columns gives
		// 150 per slot.
		var idealDesiredWidth = width/(_cols + 2);
		_scale = idealDesiredWidth/pureBonePaddedWidth;

		// Capped at 1 so revealed bones never exceed their hand size on the width fit.
		_scale = Mathf.Min(_scale, _maxScale);

		var scaledBoardHeight = _scale * boneWidth * 2 * 5;

		// For two-row layouts whose estimated height exceeds the board, the scale is recomputed
		// from the board height and replaces the width-based scale entirely.
		if (scaledBoardHeight > GameLayout.BoardSize.y && _rows == 2) {
			var pureBoardHeight = pureBonePaddedWidth * 2;
			var idealBoardHeight = GameLayout.BoardSize.y/5;
			_scale = idealBoardHeight/pureBoardHeight;
		}

		_scaledWidth = pureBonePaddedWidth * _scale;
		_scaledPadding = _bonePadding * _scale;

		_maxRowWidth = _scaledWidth * _cols + _scaledPadding * (_cols-1);
		// Left edge of the centered row, measured from the screen center; for example, width 1200
		// and row width 900 give 150 − 600 = −450.
		_rowXPosition = (width - _maxRowWidth)/2 - width/2;

		_startDelay = startDelay;
		_timePerBone = timePerBone;
	}

	public GoTweenFlow AnimateOpponent()
	{
		Vector2 firstPosition = RevealPosition("OpponentReveal");

		var flow = new GoTweenFlow();
		
		for (int i = 0; i < _count; i++)
		{
			Bone bone = _bones[i];
			BoneView boneView = BoneViews.instance.BoneViewForBone(bone);
			boneView.UpdateToParentPosition(_gameView.OpponentHandTrans);

			Vector2 colAndRow = ColumnAndRow(i);
			
			// A nubbin must exist for every index. Each bone starts hidden at its nubbin's spot
			// and appears when its tween begins.
			GameObject nub = _gameView.BadGuyHandBoneNubbins[i];
			Vector2 originalPosition = nub.transform.localPosition.ToVector2();
			
			boneView.Position = originalPosition;
			boneView.gameObject.SetActive(false);
			
			// Column 1's center sits half a bone width right of the left edge, and each later
			// column adds one padded width.
			var newX = firstPosition.x + _scaledWidth/2 + (_scaledWidth + _scaledPadding) * (colAndRow.x - 1);
			// Opponent rows go downward from the marker, and row 2 sits two padded widths below
			// row 1.
			var newY = firstPosition.y - _scaledWidth - (_scaledWidth + _scaledPadding) * 2 * (colAndRow.y - 1);
			var newPosition = new Vector2(newX, newY);
				
			var boneTween = AnimateBoneToBoard(boneView, bone, newPosition, _scale, i, true);
			flow.insert(Delay(i), boneTween);
		}

		return flow;
	}

	public GoTweenFlow AnimatePlayer()
	{	
		Vector2 firstPosition = RevealPosition("PlayerReveal");

		var flow = new GoTweenFlow();
		
		for (int i = 0; i < _count; i++)
		{
			Bone bone = _bones[i];
			BoneView boneView = BoneViews.instance.BoneViewForBone(bone);

			Vector2 colAndRow = ColumnAndRow(i);

			var newX = firstPosition.x + _scaledWidth/2 + (_scaledWidth + _scaledPadding) * (colAndRow.x - 1);
			// Player rows go upward from the marker, mirroring the opponent layout.
			var newY = firstPosition.y + _scaledWidth + (_scaledWidth + _scaledPadding) * 2 * (colAndRow.y - 1);
			var newPosition = new Vector2(newX, newY);

			var boneTween = AnimateBoneToBoard(boneView, bone, newPosition, _scale, i);
			flow.insert(Delay(i), boneTween);
		}

		return flow;
	}

	protected GoTween AnimateBoneToBoard(BoneView boneView, Bone bone, Vector2 toPosition, float scale, int index, bool removeNub = false)
	{
		var boneTween = Go.to(boneView, _timePerBone, new GoTweenConfig()
			.vector2Prop("Position", toPosition)
		    .floatProp("Scale", scale)
		    .setEaseType (GoEaseType.QuadOut)
		    .onIterationStart(s => {
			AudioManager.Instance.PlaySound(AudioManager.Sound.BoneUp);
            // Gives each bone its own depth, offset from ClearGame by its index.
            boneView.Depth = BoneView.DepthOrder.ClearGame + index;
          	boneView.Orientation = Orientation.TopUp;
          	boneView.Facing = BoneView.FacingMode.FaceUp;
          	boneView.Shadow = BoneView.ShadowMode.AboveBoard;
          	boneView.gameObject.SetActive(true);
          	if (removeNub) {
		   		_gameView.BadGuyHandBoneNubbins[index].SetActive(false);
		   	}
		   })
		);
		return boneTween;
	}

	/// <summary>
	/// Moves the named scene object horizontally to _rowXPosition in world space, so the object
	/// stays moved, then returns its local position.
	/// </summary>
	public Vector2 RevealPosition(string name) {
		var revealPosition = GameObject.Find(name).transform;
		revealPosition.position = new Vector3(_rowXPosition, revealPosition.position.y, revealPosition.position.z);
		return revealPosition.localPosition;
	}

	public float Delay(int index) {
		return _startDelay + index * _timePerBone;
	}

	/// <summary>
	/// Example with 6 columns: index 7 gives posIndex 8, which is above 6, so the result is column
	/// 2, row 2.
	/// </summary>
	public Vector2 ColumnAndRow(int index) {
		var posIndex = index + 1;

		var row = 1;
		if (posIndex > _cols) {
			row = 2;
			posIndex -= _cols;
		}
		return new Vector2(posIndex, row);
	}
}
