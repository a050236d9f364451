/*
 * Runs the end-of-round sequence for a domino finish on the domino modal. Animate reveals one
 * hand, then shows the final score through the base chain. After that it hides the modal and waits
 * delayTimeBetweenModals before setting Completed.
 */
using UnityEngine;

public class DominoAnimationOperation : EndRoundAnimationOperation
{
	/// <summary>
	/// Typed view of the base _modal. The getter returns null if the stored modal is not a
	/// DominoModal.
	/// </summary>
	public DominoModal modal {
		get { return _modal as DominoModal;  }
		set { _modal = value; }
	}

	public DominoAnimationOperation(GameData gameData, GameView gameView, bool animated, bool isGoodGuy, float delayBeforeStart = 0):base(gameData, gameView, animated, isGoodGuy, delayBeforeStart)
	{
		modal = gameView.dominoModal;
	}

	protected override void Animate()
	{
		AnimatePlayerOrOpponentSequence(() => {
			AnimateFinalScore(() => {
				modal.CachedGameObject.SetActive(false);
				AutoInstantiatingSingleton<CoroutineProxy>.Instance.DelayedLambda(modal.delayTimeBetweenModals, () => {
					Completed = true;
				});
			});
		});
	}

	void AnimatePlayerOrOpponentSequence(System.Action completion)
	{
		// When the good guy won, the opponent's leftover bones are revealed; otherwise the
		// player's are.
		if (_isGoodGuy) {	
			AnimateOpponentSequence(() => {
				completion();
			});
		} else {
			AnimatePlayerSequence(() => {
				completion();
			});
		}
	}

	void AnimateOpponentSequence(System.Action completion)
	{
		AnimateOpponentHandToReveal((t) => {
			completion();
		});
	}

	void AnimatePlayerSequence(System.Action completion)
	{
		AnimatePlayerHandToReveal((t) => {
			completion();
		});
	}

	protected override void AnimateFinalScore(System.Action completion)
	{
		// The score is read from MostRecentScore and put on the modal before the base chain fades
		// the modal in.
		_score = _gameData.MostRecentScore;
		modal.ShowFinalScore(_score);

		base.AnimateFinalScore(completion);
	}

	public override void Cancel()
	{
		base.Cancel();
		modal.CachedGameObject.SetActive(false);
	}
}
