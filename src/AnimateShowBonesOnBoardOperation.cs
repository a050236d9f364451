/*
 * Reveals the board bones. It lays out the board for the game data, starts the spinner with no
 * delay, and animates each branch from its first bone outward. Each bone grows from 0.9 through
 * 1.05 to board scale while fading in from transparent and brightening its pips from 0.3. After
 * the tweens are started, ZoomBoardForGameData is called with false. If nothing was tweened, the
 * operation completes at once.
 */
using UnityEngine;

public class AnimateShowBonesOnBoardOperation : AnimateBonesOnBoardOperation
{
    public AnimateShowBonesOnBoardOperation(GameData gameData, GameView gameView, bool playSoundForDroppedBone = false) 
        : base(gameData, gameView, playSoundForDroppedBone) {}

	protected override void StartTweens()
	{
		_gameView.LayoutBoardForGameData (_gameData);
		SetTweenValues();

        var branches = _gameData.Board.BranchList;
        var longestBranchBoneCount = GetLongestBranchBoneCount(branches);
        CalculateTweenValues(longestBranchBoneCount);

        TweenSpinner(0);
        TweenBranches(branches);

        _gameView.ZoomBoardForGameData (_gameData, false);

        if (_tweens.Count == 0)
        {
            Completed = true;
        }
	}

    protected override void TweenBranches(Branch [] branches)
    {
        var branchBoneCount = 0;

        for(var i = 0; i < branches.Length; i++)
        {
            branchBoneCount = 0;
            var branch = branches[i];
            for(var j = 0; j < branch.Count; j++)
            {
                var boneView = BoneViews.instance.BoneViewForBone(branch[j]);
                SetColliderAndScaleForBones(boneView);
                // Example: the first bone of a branch starts at 0.1s, the second at 0.15s and the
                // third at 0.2s.
                var delay = branchBoneCount++ * _delayOfBonesInBranch + _delayOfBranches;
                AnimateBoneView(boneView, delay);
                boneView.UIItem.RemoveParent();
            }
        }
    }

	/// <summary>
	/// Only bones not yet under the board's bone parent are changed. Their 2D collider is disabled
	/// and their scale is divided by the board zoom, so a zoom of 2 halves the scale.
	/// </summary>
	private void SetColliderAndScaleForBones(BoneView boneView)
	{
		if (boneView.CachedTransform.parent != _gameView.BoardView.BoneParent)
        {
			boneView.GetComponent<Collider2D>().enabled = false;
			boneView.Scale *= 1 / _gameView.BoardView.Zoomable.Scale;
         }
	}

    protected override void SetDefaultTweenValues()
    {
        _maxTime = 0f;
        _minTime = 0f;

        _scaleStartingValue = 0.9f;
        _scaleMiddleValue = 1.05f;

        _alphaStartingValue = 0f;
        _alphaMiddleValue = 1f;
        _alphaEndingValue = 1f;

        _tintStartingValue = 0.3f;
        _tintMiddleValue = 1f;
        _tintEndingValue = 1f;

        _durationOfBeginningToMiddleSizeTween = 0.13f;
        _durationOfMiddleToEndingSizeTween = 0.12f;

        _easeTypeOfBeginningToMiddleSizeTween = GoEaseType.CubicIn;
        _easeTypeOfMiddleToEndingSizeTween = GoEaseType.CubicOut;

        _delayOfBranches = 0.1f;
        _delayOfBonesInBranch = 0.05f;
    }
}
