/*
 * Highlights the board's scoring heads and, 0.3 seconds later, starts a juicebox coroutine. The
 * operation completes when every highlight callback has fired, without waiting for the juicebox.
 * Cancel stops that coroutine if it has started.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlayerScoredOperation : DataDependentGameViewOperation
{
	private Coroutine _animationCoroutine;
	private JuiceboxOperation.Type _juiceBoxType;
	private bool _isGoodGuy;

	public PlayerScoredOperation(GameData gameData, GameView gameView, JuiceboxOperation.Type juiceBoxType, bool isGoodGuy) : base(gameData, gameView)
	{
		_juiceBoxType = juiceBoxType;
		_isGoodGuy = isGoodGuy;
	}

	public override IEnumerator Run()
	{
		StartTweens();

		while (true) {
			yield return null;
		}
	}

	private void StartTweens()
	{
		AnimateScoringHeads(() => {
			Completed = true;
		});

		JuiceboxOperation juicebox = new JuiceboxOperation(_gameView, _isGoodGuy, _juiceBoxType);
		CoroutineProxy.Instance.DelayedLambda(0.3f, () => {
			_animationCoroutine = CoroutineProxy.Instance.StartCoroutine(juicebox.Run());
		});	
	}

	public void AnimateScoringHeads(System.Action completion)
	{
		List<Head> heads = _gameData.Board.ListOfScoringHeads();

		bool respectZeroBone = false;

		// Two heads on the same bone are collapsed into one highlight, which is then called with
		// respectZeroBone set.
		if (heads.Count == 2 && heads[0].Bone == heads[1].Bone) {
			respectZeroBone = true;
			heads.RemoveAt(1);
		}

		// A countdown shared by the callbacks. With no scoring heads, no callback runs, so
		// completion is never called.
		int completed = heads.Count;
		foreach (Head head in heads) {
		    BoneView boneView = BoneViews.instance.BoneViewForBone(head.Bone);
			boneView.HighlightValue(head.Value, respectZeroBone, () => {
				completed -= 1;
				if (completed == 0) {
					completion();
				}
			});
		}
	}

	public override void Cancel() {
		base.Cancel();
		if(_animationCoroutine != null) {
			CoroutineProxy.Instance.StopCoroutine(_animationCoroutine);
			_animationCoroutine = null;
		}
	}
}
