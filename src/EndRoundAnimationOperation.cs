/*
 * Base for end-of-round animations. Setup readies the modal at half scale and zero alpha and picks
 * the score sound. Subclasses reveal a hand through HandToRevealAnimation, storing the flow in
 * _flow, and then call AnimateFinalScore. That chain holds, fades the modal in with the sound,
 * holds, sweeps both hands back to the dealer, fades the modal out and calls back. The reveal and
 * to-dealer steps reorder the game data's bone lists in place with Sort and Reverse.
 * DoWithoutAnimations also calls Animate, so the non-animated path still plays the sequence.
 */
using UnityEngine;

public class EndRoundAnimationOperation : AnimationOperation
{
	/// <summary>
	/// Scale the modal starts at and shrinks back to when it fades out.
	/// </summary>
	protected float _startScale = 0.5f;
	protected EndRoundModal _modal;
	protected bool _isGoodGuy;
	protected int _score;
	protected AudioManager.Sound _sound;

	public EndRoundAnimationOperation(GameData gameData, GameView gameView, bool animated, bool isGoodGuy, float delayBeforeStart = 0):base(gameData, gameView, animated, delayBeforeStart)
	{
		_isGoodGuy = isGoodGuy;
	}

	protected override void Setup()
	{
		_gameView.playerHand.UpdateWithGameData(null);
		// Chosen here and played later by AnimateModal's fade-in.
		_sound = _isGoodGuy ? AudioManager.Sound.WonRoundScore : AudioManager.Sound.ScoreOpponent;
		this._modal.CachedGameObject.SetActive(true);
		this._modal.Scale = _startScale;
		this._modal.Alpha = 0;
		this._modal.goodGuyScored = _isGoodGuy;
	}

	protected override void DoWithoutAnimations()
	{
		Animate();
	}

	protected void AnimateOpponentHandToReveal(System.Action<AbstractGoTween> completion)
	{
		// Sorts the opponent's list itself, so the game data keeps the sorted order after the
		// reveal.
		_gameData.BadGuy.Bones.Sort();
		var animation = new HandToRevealAnimation(_gameView, _gameData.BadGuy.Bones, _modal.delayAfterModalFadeAnimation, _modal.delayPerBoneRevealAnimation);
		_flow = animation.AnimateOpponent();

		_flow.setOnCompleteHandler(completion);
		_flow.play();	
	}

	protected void AnimatePlayerHandToReveal(System.Action<AbstractGoTween> completion)
	{
		// Sorts the player's list itself, so the game data keeps the sorted order after the
		// reveal.
		_gameData.GoodGuy.Bones.Sort();
		var animation = new HandToRevealAnimation(_gameView, _gameData.GoodGuy.Bones, _modal.delayAfterModalFadeAnimation, _modal.delayPerBoneRevealAnimation);

		_flow = animation.AnimatePlayer();
		
		_flow.setOnCompleteHandler(completion);
		_flow.play();	
	}

	protected virtual void AnimateFinalScore(System.Action completion)
	{
		_chain = new GoTweenChain();
		var endFadeAnimation = AnimateModal(_modal, alpha: 1, scale: 1, easing: GoEaseType.BackOut, playSound: true, completion: (t) => {});
		var startFadeAnimation = AnimateModal(this._modal, alpha: 0, scale: _startScale, easing: GoEaseType.BackIn, playSound:false, completion: (t) => {});
		// The larger hand sets the duration. For example, 5 and 3 bones at 0.1 s each give 0.5 s,
		// which is when HandToDealer's last bone, started at 4 × 0.1 s, finishes.
		float handToDealerDuration = Mathf.Max(_gameData.GoodGuy.Bones.Count, _gameData.BadGuy.Bones.Count) * _modal.durationBoneToDealerAnimation;

		// Tween with no properties, used as a timer. After delayTimeBetweenModals it starts both
		// hands' to-dealer flows, which run on their own.
		var handToDealerAnimation = Go.to(_modal, handToDealerDuration, new GoTweenConfig()
		                                  .setDelay(_modal.delayTimeBetweenModals)
		                                  .onIterationStart(t => {
			AnimateOpponentHandToDealer();
			AnimatePlayerHandToDealer();
			return;
		}));

		// Timer tween that calls completion once delayTimeBetweenModals has passed.
		var _callback = Go.to(_modal, _modal.delayTimeBetweenModals, new GoTweenConfig().onComplete(t => {
			completion();
			}));

		// Order of the chain: hold on the bones, fade in, hold on the score, sweep to the dealer,
		// fade out, call back, then a 0.05 s tail.
		_chain.appendDelay(_modal.durationHoldOnJustBones);
		_chain.append(endFadeAnimation);
		_chain.appendDelay(_modal.durationHoldFinalScore);
		_chain.append(handToDealerAnimation);
		_chain.append(startFadeAnimation);
		_chain.append(_callback);
		_chain.appendDelay(0.05f);
		_chain.play();
	}

	/// <summary>
	/// Tweens the modal's Alpha and Scale over durationFadeModal. When the tween initialises, it
	/// plays the score sound if asked and activates the modal.
	/// </summary>
	protected virtual GoTween AnimateModal(EndRoundModal modal, float alpha, float scale, GoEaseType easing, bool playSound, System.Action<AbstractGoTween> completion)
	{
		return new GoTween(modal, modal.durationFadeModal, new GoTweenConfig()
		                                      .floatProp("Alpha", alpha)
		                                      .floatProp("Scale", scale)
		                                      .setEaseType (easing)
		                                      .onInit(t => 
		{
			if (playSound) {
				AudioManager.Instance.PlaySound(_sound);
			}
			modal.gameObject.SetActive(true);
		}).onComplete(completion));
	}

	protected void AnimatePlayerHandToDealer()
	{
		// Reverses the list in place, so the bones return in the reverse of their sorted order;
		// calling it again restores the order.
		_gameData.GoodGuy.Bones.Reverse();
		HandToDealer(_gameData.GoodGuy.Bones);
	}

	protected void AnimateOpponentHandToDealer()
	{
		_gameData.BadGuy.Bones.Reverse();
		HandToDealer(_gameData.BadGuy.Bones);
	}

	/// <summary>
	/// Inserts bone i at i × durationBoneToDealerAnimation, so each bone starts as the one before
	/// it finishes.
	/// </summary>
	void HandToDealer(BoneList bones)
	{
		GoTweenFlow flow = new GoTweenFlow();
		for (int i = 0; i < bones.Count; i++)
		{
			Bone bone = bones[i];
			BoneView boneView = BoneViews.instance.BoneViewForBone(bone);
			GoTween boneTween = AnimateBoneToDealer(boneView, bone);
			float timeForInsert = i * _modal.durationBoneToDealerAnimation;
			flow.insert(timeForInsert, boneTween);
		}
		flow.play();
	}

	protected GoTween AnimateBoneToDealer(BoneView boneView, Bone bone, bool isGoodGuyHand = false)
	{
		// Reparents the bone to the default parent, then tweens it to Vector2.zero at good-guy
		// hand scale with BackIn easing.
		boneView.UpdateToParentPosition(_gameView.DefaultBoneParent);
		var boneTween = Go.to(boneView, _modal.durationBoneToDealerAnimation, new GoTweenConfig().vector2Prop("Position", Vector2.zero)
		                      .floatProp("Scale", GameLayout.BoneViewScale.GoodGuyHand)
		                      .setEaseType (GoEaseType.BackIn)
		                      .onIterationStart(s => 
		                                        {
			AudioManager.Instance.PlaySound(AudioManager.Sound.BoneUp);
			boneView.Depth = BoneView.DepthOrder.ClearGame;
		                                        }
		                      )
		                      .onComplete(t => 
		            {
			boneView.Orientation = Orientation.TopUp;
			boneView.Shadow = BoneView.ShadowMode.None;
		                      }
		                                   )
		                      );
		return boneTween;
	}

	/// <summary>
	/// Activates the first count nubbins; count must not exceed the nubbin list length.
	/// </summary>
	protected void AddNubbinsForBones(int count)
	{
		for (int i = 0; i < count; i++)
		{
			GameObject nubbin = _gameView.BadGuyHandBoneNubbins[i];
			nubbin.SetActive(true);
		}
	}

	protected void RemoveAllNubbins()
	{
		foreach (GameObject nubbin in _gameView.BadGuyHandBoneNubbins) {
			nubbin.SetActive(false);
		}
	}

	public override string ToString()
	{
		return string.Format("EndRoundAnimationOperation\n{0}", _gameData.ToString());
	}
}
