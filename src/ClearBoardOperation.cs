/*
 * Returns every bone view to the default bone parent after a fixed start delay, either with
 * animation or at once. On the animated path, boneyard bones (other than boneyard-space entries)
 * are snapped immediately. Branch bones fly back outer end first, each 0.1s after the previous one
 * in its branch, and the spinner follows the longest branch. These tweens are tracked in _tweens,
 * and Completed is set when the last one finishes. The unanimated path snaps every bone view
 * instead.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ClearBoardOperation : DataDependentGameViewOperation
{
    private List<GoTween> _tweens;
    private int _nubbinCounter;
    /// <summary>
    /// Depth applied to each flying bone when its tween actually starts.
    /// </summary>
    private float _depth;
    private bool _animated;
    
    private float _delayStart = 0.1f;
    private float _delayTime = 0.1f;
    private float _animationTime = 0.3f;

    public ClearBoardOperation(GameData gameData, GameView gameView, bool animated) : base(gameData, gameView) 
    { 
        _animated = animated; 
    }

    public override IEnumerator Run()
    {
        if(_gameData == null)
        {
            _animated = false;
        }

        // This delay is applied on both the animated and the unanimated path.
        yield return new WaitForSeconds(_delayStart);
        StartTweens();

        while (true)
        {          
            yield return null;
        }
    }

    private void StartTweens()
    {
        if (_animated)
        {
            DoWithAnimations();
        }
        else
        {
            DoWithoutAnimations();
        }  
    }

    public void DoWithAnimations()
    {
        _gameView.playerHand.UpdateWithGameData(_gameData);

        _depth = BoneView.DepthOrder.ClearGame;

        foreach (Bone bone in _gameData.Boneyard)
        {
            if(bone.IsABoneyardSpace)
            {
                continue;
            }
            var boneView = BoneViews.instance.BoneViewForBone(bone);
            UpdateBoneViewWithoutAnimation(boneView);
        }

        var branches = _gameData.Board.BranchList;
        var boneCount = 0;  
        var longestBranchBoneCount = 0;

        for (var i = 0; i < branches.Length; i++)
        {
            boneCount = 0;
            var branch = branches[i];
            for (var j = branch.Count - 1; j >= 0; j--)
            {
                var boneView = BoneViews.instance.BoneViewForBone(branch[j]);
                // Example: the outermost bone starts at 0s, the next at 0.1s and the third at
                // 0.2s.
                var delay = boneCount++ * _delayTime;
                UpdateBoneViewWithAnimation(boneView, delay);
            }
            longestBranchBoneCount = Mathf.Max(longestBranchBoneCount, boneCount);
        }

        var spinnerBoneView = BoneViews.instance.BoneViewForBone(_gameData.Board.Spinner);
        // Example: with a longest branch of 3 bones, the spinner starts at 0.3s, one step after
        // that branch's last bone starts at 0.2s.
        if (spinnerBoneView != null)
        {
            // The spinner waits for the longest branch.
            UpdateBoneViewWithAnimation(spinnerBoneView, longestBranchBoneCount*_delayTime);
        }
    }

    /// <summary>
    /// Moves the view under the default parent first, then tweens it to position zero and hand
    /// scale. The sound, depth, shadow removal and activation happen when the tween begins after
    /// its delay, not when it is created. The list is created on first use, which is how the
    /// unanimated path can tell whether any tween exists.
    /// </summary>
    private void UpdateBoneViewWithAnimation(BoneView boneView, float delay)
    {
        if (_tweens == null)
        {
            _tweens = new List<GoTween>();
        }

        boneView.UpdateToParentPosition(_gameView.DefaultBoneParent);

        var tween = Go.to(boneView, _animationTime, new GoTweenConfig()
            .vector2Prop("Position", Vector2.zero)
            .floatProp("Scale", GameLayout.BoneViewScale.GoodGuyHand)
            .setDelay(delay)
            .setEaseType(GoEaseType.SineIn)
            .onIterationStart(s => 
            {
                AudioManager.Instance.PlaySound(AudioManager.Sound.BoneUp);
                boneView.Depth = _depth;
                boneView.Shadow = BoneView.ShadowMode.None;
                boneView.gameObject.SetActive(true);
            })
            .onComplete(t => 
            {
                // Orientation is snapped only at the end, rather than tweened.
                boneView.Orientation = Orientation.TopUp;
                TweenFinished(t);
            }));
        _tweens.Add(tween);
    }

    public void TweenFinished(AbstractGoTween tween)
    {
        _tweens.Remove((GoTween)tween);

        if(_tweens.Count == 0)
        {
            Completed = true;
        }
    }
    
    public void DoWithoutAnimations()
    {
        _gameView.playerHand.UpdateWithGameData(_gameData);

        foreach (var boneView in BoneViews.instance.Values)
        {
            UpdateBoneViewWithoutAnimation(boneView);
        }

        // On this path Completed is set only when no animated tween has ever been created.
        if (_tweens == null)
        {
	        Completed = true;
        }
    }

    private void UpdateBoneViewWithoutAnimation(BoneView boneView)
    {
        // Kills the tweens on both the view and its transform, so that running animations cannot
        // move the bone after it is snapped into place.
        Go.killAllTweensWithTarget(boneView);
        Go.killAllTweensWithTarget(boneView.CachedTransform);
        boneView.UpdateToParentPosition(_gameView.DefaultBoneParent);
        boneView.CachedTransform.localPosition = Vector3.zero;
        boneView.Orientation = Orientation.TopUp;
        boneView.Scale = 1f;
    }

	/// <summary>
	/// Destroys the tracked tweens before the base cancel runs.
	/// </summary>
	public override void Cancel()
    {
        if(_tweens != null)
        { 
            foreach(GoTween t in _tweens)
            {
                t.destroy();
            }
            
            _tweens.Clear();
        }
        base.Cancel();    
    }

    public override string ToString()
    {
        return string.Format("ClearGameOperation\n{0}", _gameData.ToString());
    }
}
