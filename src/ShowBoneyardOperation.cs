/*
 * Slides the boneyard to its visible or hidden layout position with a 0.4-second back-out tween.
 * The operation completes when that tween ends, or at once if the boneyard is already there.
 */
using System.Collections;
using UnityEngine;

public class ShowBoneyardOperation : GameViewOperation
{
	private bool _shouldShowBoneyard;
	private GoTween _tween;

	public ShowBoneyardOperation(GameView gameView, bool shouldShowBoneyard) : base(gameView)
	{
		_shouldShowBoneyard = shouldShowBoneyard;
	}

	public override IEnumerator Run()
	{
		StartTween();

		while (true) {
			yield return null;
		}
	}

	private void StartTween()
	{
		Transform boneyardTr = _gameView.BoneyardTransform;

		Vector3 targetPosition;

		if (_shouldShowBoneyard) {
			targetPosition = GameLayout.BoneyardVisiblePos;
		} else {
			targetPosition = GameLayout.BoneyardHiddenPos;
		}

		// Already at the target, so no tween starts and Cancel has nothing to destroy.
		if(boneyardTr.localPosition == targetPosition) {
			Completed = true;
			return;
		}

		_tween = Go.to(boneyardTr, 0.4f,
			new GoTweenConfig()
			.localPosition(targetPosition)
			.setEaseType(GoEaseType.BackOut));

		// The object is activated when the show tween starts and deactivated only after the hide
		// tween ends, so it stays visible during the motion.
		_tween.setonIterationStartHandler((AbstractGoTween c) => {
			if (_shouldShowBoneyard) {
				boneyardTr.gameObject.SetActive(true);
			}
		});

		_tween.setOnCompleteHandler((AbstractGoTween c) => {
			Completed = true;

			if (!_shouldShowBoneyard) {
				boneyardTr.gameObject.SetActive(false);
			}
		});
	}

	public override void Cancel() {
        if (_tween != null) {
			_tween.destroy();
		}
		Canceled = true;
	}
}
