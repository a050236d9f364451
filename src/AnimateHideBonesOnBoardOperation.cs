/*
 * Hides the board bones. Each branch is animated from its outer end inward, and each bone swells
 * slightly to 1.08, then shrinks back while fading to transparent and dimming its pips to 0.3. The
 * spinner goes last, one step after the longest branch's final bone. Both time bounds are zero, so
 * CalculateTweenValues leaves the timing unchanged. If nothing was tweened, the operation
 * completes at once.
 */
using UnityEngine;

public class AnimateHideBonesOnBoardOperation : AnimateBonesOnBoardOperation
{
	private float _spinnerDelay;
	
	public AnimateHideBonesOnBoardOperation(GameData gameData, GameView gameView, bool playSoundForDroppedBone = false) 
        : base(gameData, gameView, playSoundForDroppedBone) {}

    protected override void StartTweens()
    {        
        SetTweenValues();

        var branches = _gameData.Board.BranchList;
        var longestBranchBoneCount = GetLongestBranchBoneCount(branches);
        CalculateTweenValues(longestBranchBoneCount);

        TweenBranches(branches);
        // This call must follow TweenBranches, because _spinnerDelay is computed there.
        TweenSpinner(_spinnerDelay);   
     
        if (_tweens.Count == 0)
        {
	        Completed = true;
        }
    }

    protected override void TweenBranches(Branch [] branches)
    {
        var longestBranchBoneCount = 0;        
        var branchBoneCount = 0;

        for(var i = 0; i < branches.Length; i++)
        {
            branchBoneCount = 0;
            var branch = branches[i];
            // Walks the branch backwards, so the outermost bone starts first.
            for(var j = branch.Count - 1; j >= 0; j--)
            {
                var boneView = BoneViews.instance.BoneViewForBone(branch[j]);
                // Example: the third bone from the end gets 2*0.05+0.1 = 0.2s.
                var delay = branchBoneCount++ * _delayOfBonesInBranch + _delayOfBranches;
                AnimateBoneView(boneView, delay);
                boneView.UIItem.RemoveParent();
            }

            if(branchBoneCount > longestBranchBoneCount)
            {
                longestBranchBoneCount = branchBoneCount;
            }
        }

        // When every branch is empty, _spinnerDelay keeps its default of 0. Example: a longest
        // branch of 4 gives 4*0.05+0.1 = 0.3s, one bone step after that branch's last bone, which
        // starts at 0.25s.
        if(longestBranchBoneCount != 0)
        {
            _spinnerDelay = longestBranchBoneCount * _delayOfBonesInBranch + _delayOfBranches;
        }  
    }

    protected override void SetDefaultTweenValues()
    {
        _maxTime = 0f;
        _minTime = 0f;

        _scaleStartingValue = 1.0f;
        _scaleMiddleValue = 1.08f;

        _alphaStartingValue = 1f;
        _alphaMiddleValue = 1f;
        _alphaEndingValue = 0f;

        _tintStartingValue = 1f;
        _tintMiddleValue = 1f;
        _tintEndingValue = 0.3f;

        _durationOfBeginningToMiddleSizeTween = 0.13f;
        _durationOfMiddleToEndingSizeTween = 0.12f;

        _easeTypeOfBeginningToMiddleSizeTween = GoEaseType.CubicIn;
        _easeTypeOfMiddleToEndingSizeTween = GoEaseType.CubicOut;

        _delayOfBranches = 0.1f;
        _delayOfBonesInBranch = 0.05f;
    }
}
