/*
 * Plays the end-of-round sequence for a locked round. The opponent's and the player's hands are
 * revealed in parallel, each followed by a hold. Only when both have finished does it show who
 * scored and then the final score. The _someoneCompletedBonesToBoard flag acts as a gate that
 * waits for both sequences. Both modals are hidden on completion and on cancel.
 */
using UnityEngine;

public class LockedRoundAnimationOperation : EndRoundAnimationOperation
{
	private System.Action _cachedCompletion;
	private bool _someoneCompletedBonesToBoard;
	private LockedRoundModal _lockedRoundModal;
	private DominoModal _dominoModal;
	
	public LockedRoundAnimationOperation(GameData gameData, GameView gameView, bool animated, bool isGoodGuy, float delayBeforeStart = 0) : base(gameData, gameView, animated, isGoodGuy, delayBeforeStart)
	{
		_lockedRoundModal = gameView.lockedRoundModal;
		_modal = _lockedRoundModal;
		_dominoModal = gameView.dominoModal;
	}

    protected override void Animate() {
		AnimateOpponentSequence(() => {
			WhoFinishedFirst();
		});
		
		AnimatePlayerSequence(() =>  {
			WhoFinishedFirst();
		});
    }

	private void WhoFinishedFirst() {
		// The first sequence to finish only sets the flag. The second one goes on, so the
		// who-scored animation starts once.
		if(!_someoneCompletedBonesToBoard) {
			_someoneCompletedBonesToBoard = true;
			return;
		}

		AnimateWhoScored(() => {
			AnimateFinalScore(() => {
				_lockedRoundModal.CachedGameObject.SetActive(false);
				_dominoModal.CachedGameObject.SetActive(false);
				// Reset so the gate starts closed again.
				_someoneCompletedBonesToBoard = false;
				Completed = true;
			});
		});
	}

	private void AnimateOpponentSequence(System.Action completion)
	{
		AnimateOpponentHandToReveal((AbstractGoTween t) => {
			HoldOnBones(() => {
				completion();
			});
		});
	}

	private void AnimatePlayerSequence(System.Action completion)
	{
		AnimatePlayerHandToReveal((AbstractGoTween t) => {
			HoldOnBones(() => {
				completion();
			});
		});
	}

	private void HoldOnBones(System.Action completion)
	{
		// A tween with no properties, used only as a timer of durationHoldBonesScore seconds.
		Go.to(_modal, _modal.durationHoldBonesScore, new GoTweenConfig()
			.onComplete((AbstractGoTween t) => {
				completion();
		}));
	}

	private void AnimateWhoScored(System.Action completion)
	{
		_modal = _lockedRoundModal;
		_chain = new GoTweenChain();
		_chain.appendDelay(_lockedRoundModal.delayAfterModalFadeAnimation);

		string playerName = _isGoodGuy ? _gameView.PlayerNameText.text : _gameView.OpponentNameText.text;
		_lockedRoundModal.ShowWhoScoredTitle(playerName);

		GoTween showModalTween = AnimateModal(_lockedRoundModal, 1.0f, 1.0f, GoEaseType.SineOut, false, (AbstractGoTween t) =>  {
		});

		GoTween hideModalTween = AnimateModal(_lockedRoundModal, 0.0f, _startScale, GoEaseType.SineIn, false, (AbstractGoTween t) =>  {
		});

		GoTween completionTween = Go.to(_lockedRoundModal, _lockedRoundModal.delayTimeBetweenModals, new GoTweenConfig()
			.onComplete((AbstractGoTween t) => {
				_lockedRoundModal.gameObject.SetActive(false);
				completion();
		}));
		
		// Chain order: the initial delay, the show tween, a hold of durationHoldWhoScored, the
		// hide tween back to _startScale, a delayTimeBetweenModals wait that deactivates the modal
		// and calls completion, then 0.05 seconds.
		_chain.append(showModalTween);
		_chain.appendDelay(_lockedRoundModal.durationHoldWhoScored);
		_chain.append(hideModalTween);
		_chain.append(completionTween);
		_chain.appendDelay(0.05f);
		_chain.play();
	}


	protected override void AnimateFinalScore(System.Action completion)
	{
		// Switches the shared _modal to the domino modal and loads the round's most recent score
		// before the base class animates it.
		_score = _gameData.MostRecentScore;
		_modal = _dominoModal;
		_modal.ShowFinalScore(_score);
		base.AnimateFinalScore(completion);
	}

	public override void Cancel()
	{
		base.Cancel();
		_lockedRoundModal.CachedGameObject.SetActive(false);
		_dominoModal.CachedGameObject.SetActive(false);
	}
}
