/*
 * Base for operations that animate each board bone through a two-stage tween of scale, pip tint
 * and alpha (start to middle, then middle to end), each bone after its own delay. A subclass fills
 * the tween fields in SetDefaultTweenValues, and its StartTweens calls SetTweenValues,
 * CalculateTweenValues with the longest branch length, and then the branch and spinner tweens,
 * which all go through AnimateBoneView. Each started chain is kept in _tweens and removed when it
 * finishes, and the operation is marked Completed when the list empties. Run starts the tweens
 * once and then yields forever, so the end is signalled through Completed or Canceled.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AnimateBonesOnBoardOperation : DataDependentGameViewOperation 
{
    /// <summary>
    /// Bounds on the total motion duration. A value of zero or less turns that bound off.
    /// </summary>
    protected float _maxTime;
    protected float _minTime;

    /// <summary>
    /// Multipliers on the board bone scale. The final stage always returns to the plain board
    /// scale.
    /// </summary>
    protected float _scaleStartingValue;
    protected float _scaleMiddleValue;

    protected float _alphaStartingValue;
    protected float _alphaMiddleValue;
    protected float _alphaEndingValue;

    protected float _tintStartingValue;
    protected float _tintMiddleValue;
    protected float _tintEndingValue;

    protected float _durationOfBeginningToMiddleSizeTween;
    protected float _durationOfMiddleToEndingSizeTween;

    protected GoEaseType _easeTypeOfBeginningToMiddleSizeTween;
    protected GoEaseType _easeTypeOfMiddleToEndingSizeTween;

    protected float _delayOfBranches;
    protected float _delayOfBonesInBranch;
    
    protected bool _playSoundForDroppedBone;

    /// <summary>
    /// Chains that are still running. TweenFinished sets Completed when this list becomes empty.
    /// </summary>
    protected List<AbstractGoTween> _tweens;

    public AnimateBonesOnBoardOperation(GameData gameData, GameView gameView, bool playSoundForDroppedBone) : base(gameData, gameView)
    {
        _playSoundForDroppedBone = playSoundForDroppedBone;
        _tweens = new List<AbstractGoTween>();
    }

    public override IEnumerator Run()
    {
        StartTweens();        
        while (true)
        {           
            yield return null;
        }
    }

    protected virtual void StartTweens() {}
 
    protected void SetTweenValues()
    {
        SetDefaultTweenValues();
    }

    /// <summary>
    /// Returns 0 for an empty branch array.
    /// </summary>
    protected int GetLongestBranchBoneCount(Branch [] branches)
    {
        var branchBoneCount = 0;

        for (var i = 0; i < branches.Length; i++)
        {
            branchBoneCount = Mathf.Max(branchBoneCount, branches[i].Count);
        }
        return branchBoneCount;
    }

    /// <summary>
    /// Estimates the total motion time: the last bone of the longest branch starts after (n-1) bone
    /// delays plus the branch delay, then runs both stages. Example: n=5, bone delay 0.05, branch
    /// delay 0.1 and stages 0.13+0.12 give 0.2+0.1+0.25 = 0.55s. With _maxTime 0.4, every time is
    /// multiplied by 0.4/0.55 ≈ 0.727.
    /// </summary>
    protected void CalculateTweenValues(int longestBranchBoneCount)
    {        
        var lastBoneInBranchDelay = longestBranchBoneCount - 1;
        var durationOfBranchDelays = lastBoneInBranchDelay*_delayOfBonesInBranch + _delayOfBranches;

        var durationOfSingleBoneTween = _durationOfBeginningToMiddleSizeTween + _durationOfMiddleToEndingSizeTween;
        var motionDuration = durationOfBranchDelays + durationOfSingleBoneTween;

        if(_maxTime > 0f && (motionDuration > _maxTime))
        {
            ScaleTweenTimes(_maxTime/motionDuration);
        }

        if(_minTime > 0f && (motionDuration < _minTime))
        {
            ScaleTweenTimes(_minTime/motionDuration);
        }
    }

    /// <summary>
    /// Multiplies every delay and stage duration by the same factor. This keeps the relative timing
    /// between bones and scales the total motion duration by exactly that factor.
    /// </summary>
    private void ScaleTweenTimes(float offset)
    {
        _delayOfBranches *= offset;
        _delayOfBonesInBranch *= offset;
        _durationOfBeginningToMiddleSizeTween *= offset;
        _durationOfMiddleToEndingSizeTween *= offset;
    }

    protected void TweenSpinner(float delay)
    {
        var boneView = BoneViews.instance.BoneViewForBone(_gameData.Board.Spinner);
        // Nothing is animated when no view is found for the spinner.
        if (boneView != null)
        {
            AnimateBoneView(boneView, delay);
            boneView.UIItem.RemoveParent();
        }
    }

    protected virtual void TweenBranches(Branch[] branches) {}
   
    /// <summary>
    /// Snaps the view to its laid-out board position and orientation, face up at board depth, and
    /// applies the starting values. It then chains delay, stage one and stage two. The view is
    /// reparented only when it is not already under the board's bone parent.
    /// </summary>
    protected void AnimateBoneView(BoneView boneView, float delay)
    {
        if (boneView.CachedTransform.parent != _gameView.BoardView.BoneParent)
        {
            boneView.UpdateToParentPosition(_gameView.BoardView.BoneParent);
        }

        var scale = GameLayout.BoneViewScale.Board;
        boneView.Position = boneView.LayoutTestPosition;
        boneView.Orientation = boneView.LayoutTestOrientation;
        boneView.Facing = BoneView.FacingMode.FaceUp;
        boneView.Depth = BoneView.DepthOrder.BoardBone;
        boneView.Shadow = BoneView.ShadowMode.OnBoard;
        boneView.Scale = scale * _scaleStartingValue;
        boneView.PipsColor = _tintStartingValue;
        boneView.Alpha = _alphaStartingValue;
        boneView.gameObject.SetActive(true);

        var scaleBeginningToMiddleTween = Go.to(boneView, _durationOfBeginningToMiddleSizeTween, new GoTweenConfig()
            .floatProp("Scale", scale * _scaleMiddleValue)
            .floatProp("PipsColor", _tintMiddleValue)
            .floatProp("Alpha", _alphaMiddleValue)
            .setEaseType(_easeTypeOfBeginningToMiddleSizeTween));

        var scaleMiddleToEndingTween = Go.to(boneView, _durationOfMiddleToEndingSizeTween, new GoTweenConfig()
            .floatProp("Scale", scale)
            .floatProp("PipsColor", _tintEndingValue)
            .floatProp("Alpha", _alphaEndingValue)
            .setEaseType(_easeTypeOfMiddleToEndingSizeTween));

        var boneTweenChain = new GoTweenChain();
        boneTweenChain.appendDelay(delay)
            .append(scaleBeginningToMiddleTween)
            .append(scaleMiddleToEndingTween);

        // Each chain reports itself to TweenFinished when it ends, which is how _tweens shrinks
        // toward completion.
        boneTweenChain.setOnCompleteHandler(c => TweenFinished(c));
        boneTweenChain.play();

        _tweens.Add(boneTweenChain);
    }

    public void TweenFinished(AbstractGoTween tween)
    {
        _tweens.Remove(tween);

        // Completed is set only when the last chain ends. If no bone was animated this method
        // never runs, so the subclasses set Completed themselves when _tweens is empty after
        // starting.
        if(_tweens.Count == 0)
        {
            Completed = true;
        }
    }

    /// <summary>
    /// Destroys every running chain, empties the list and marks Canceled. Completed is not set on
    /// this path.
    /// </summary>
    public override void Cancel()
    {
        foreach (var tween in _tweens)
        {
            tween.destroy();	
        }
        _tweens.Clear();
        Canceled = true;
    }

    protected virtual void SetDefaultTweenValues() {}

    public override string ToString()
    {
        return string.Format("{0}\n{1}", GetType().Name, _gameData.ToString());
    }
}
