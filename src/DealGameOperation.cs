/*
 * Animates the deal of a new hand. Run starts one tween per bone for both hands, then yields every
 * frame and never finishes by itself; completion is reported through Completed. The player's bones
 * slide face up into the player hand. The opponent's bones slide face down to the nubbin spots and
 * are deactivated on arrival. Each tween that finishes removes itself from _tweens. Opponent
 * finishes reveal nubbins one by one through _nubbinCounter. When the list empties, Completed is
 * set and any nubbins still hidden are shown. Cancel destroys whatever tweens remain.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DealGameOperation : DataDependentGameViewOperation
{
	/// <summary>
	/// Tweens still running. The list is created lazily by UpdateBoneView, and TweenFinished marks
	/// the operation done when it becomes empty.
	/// </summary>
	List<GoTween> _tweens;
	/// <summary>
	/// Number of opponent tweens finished so far. After the k-th finish (counting from 0), nubbins
	/// 0 through k are active.
	/// </summary>
	int _nubbinCounter;

	public DealGameOperation(GameData gameData, GameView gameView): base(gameData, gameView)
	{
	}

	public override IEnumerator Run()
	{
		StartTweens();
		while (true) {
			yield return null;
		}
	}

	void StartTweens()
	{
		AudioManager.Instance.PlaySound(AudioManager.Sound.HandDealt);

		_gameView.ZoomBoardForGameData(_gameData, animate: false);
		_gameView.playerHand.UpdateWithGameData(_gameData);

		for (int i = 0; i < _gameData.GoodGuy.Bones.Count; i++)
		{
			Bone bone = _gameData.GoodGuy.Bones[i];
			BoneView boneView = BoneViews.instance.BoneViewForBone(bone);
			boneView.GetComponent<Collider2D>().enabled = true;
			BoneView.PlacementInfo placement = _gameView.playerHand.PlacementForBoneViewAtIndex(i);
			// Staggers starts by 0.2 s per bone; for example, bone 3 starts at 0.6 s. Both hands
			// use the same stagger, so the i-th bone of each hand moves at the same time.
			float delay = (i * 0.40f) / 2;
			// A startVisible of 1 activates the view now, and an endVisible of -1 leaves it active
			// when the tween ends.
			UpdateBoneView(boneView, placement.position, placement.depth, Orientation.TopUp, GameLayout.BoneViewScale.GoodGuyHand, BoneView.FacingMode.FaceUp, _gameView.playerHand.CachedTransform, 1, -1, delay, isBadGuy: false);
			boneView.UIItem.UpdateParent();
		}

		// Hides surplus nubbins beyond the opponent's bone count. Nubbins within the count keep
		// their current state until the tweens reveal them.
		for (int i = 0; i < _gameView.BadGuyHandBoneNubbins.Count; i++) {
			GameObject nubbin = _gameView.BadGuyHandBoneNubbins[i];
			if (i >= _gameData.BadGuy.Bones.Count && nubbin.activeSelf) {
	   			nubbin.SetActive(false);
			}
		}
		// Reset before any opponent tween can finish, so the reveals start again from nubbin 0.
		_nubbinCounter = 0;
		for (int i = 0; i < _gameData.BadGuy.Bones.Count; i++)
		{
			Bone bone = _gameData.BadGuy.Bones[i];
			BoneView boneView = BoneViews.instance.BoneViewForBone(bone);
			Vector2 position = _gameView.PositionForBadGuyBoneNubbin(i).ToVector2();
			float delay = (i * 0.40f) / 2;
			// An endVisible of 0 deactivates the bone view when it arrives, so the opponent's hand
			// stays visible only through its nubbins.
			UpdateBoneView(boneView, position, BoneView.DepthOrder.OpponentBone, Orientation.TopUp, GameLayout.BoneViewScale.BadGuyHand, BoneView.FacingMode.FaceDown, _gameView.OpponentHandTrans, 1, 0, delay, isBadGuy: true);
			boneView.UIItem.RemoveParent();
		}
	}

	/// <summary>
	/// For startVisible and endVisible, 1 activates the bone view, 0 deactivates it, and any other
	/// value leaves its active state unchanged. The tween is recorded in _tweens so completion can
	/// be tracked.
	/// </summary>
	void UpdateBoneView(BoneView boneView, Vector2 position, float depth, Orientation orientation, float scale, BoneView.FacingMode facing, Transform parent, int startVisible, int endVisible, float delay, bool isBadGuy)
	{


		if (startVisible == 1) {
			boneView.gameObject.SetActive(true);
		} else if (startVisible == 0) {			
			boneView.gameObject.SetActive(false);
		}
		boneView.UpdateToParentPosition(parent);
		boneView.Orientation = orientation;
		boneView.Depth = depth;
		boneView.Shadow = BoneView.ShadowMode.None;
		if (_tweens == null) {
			_tweens = new List<GoTween>();
		}
		GoTween tween = Go.to(boneView, 
		                      0.40f, 
		                      new GoTweenConfig()
		                      .vector2Prop("Position", position)
		                      .floatProp("Scale", scale)
		                      .setDelay(delay)
		                      .setEaseType (GoEaseType.QuadOut)
		                      .onIterationStart(s => 
		                                        {	
			// Runs when the tween actually begins, after its delay, so a bone keeps its old tint
			// and facing while it waits.
			boneView.ResetAlphaAndTint();
			if (boneView.Facing != facing) {
		   				boneView.Facing = facing;
		   			}
		                                        }
		                      )
		                      .onComplete(t => 
		            {
			if (endVisible == 1) {
				boneView.gameObject.SetActive(true);
			} else if (endVisible == 0) {	
				boneView.gameObject.SetActive(false);
			}

			TweenFinished(t, isBadGuy);
		            }
		                                   )
		                      );
		_tweens.Add(tween);
	}

	/// <summary>
	/// Removes the finished tween. For opponent tweens it activates nubbins 0 through
	/// _nubbinCounter, stopping at the first index above the counter; for example, with the counter
	/// at 2 it shows nubbins 0, 1 and 2, and the counter then becomes 3.
	/// </summary>
	public void TweenFinished(AbstractGoTween tween, bool isBadGuy)
	{
		_tweens.Remove(tween as GoTween);
		if (isBadGuy) {
			for (int i = 0; i < _gameView.BadGuyHandBoneNubbins.Count; i++) {
				if (_nubbinCounter < i) {
					break;
				}
				GameObject nubbin = _gameView.BadGuyHandBoneNubbins[i];
				if (!nubbin.activeSelf) {
		   			nubbin.SetActive(true);
		   		}
			}
			_nubbinCounter += 1;
		}

		// Only the last tween to finish ends the operation.
		if (_tweens.Count == 0) {
			Completed = true;
			AllTweensFinished();
		}
	}

	/// <summary>
	/// Activates every nubbin whose index is within the opponent's bone count, so the final nubbin
	/// display matches the hand size whatever order the tweens finished in.
	/// </summary>
	void AllTweensFinished()
	{
		// catch any missed nubbins
		for (int i = 0; i < _gameView.BadGuyHandBoneNubbins.Count; i++) {
			GameObject nubbin = _gameView.BadGuyHandBoneNubbins[i];
			if (i < _gameData.BadGuy.Bones.Count &&  !nubbin.activeSelf) {
	   			nubbin.SetActive(true);
	   		}
		}
	}

	/// <summary>
	/// Destroys the outstanding tweens and clears the list before flagging the cancel.
	/// </summary>
	public override void Cancel()
	{
		if (_tweens != null) {
			foreach (GoTween tween in _tweens) {
				tween.destroy();
			}
			_tweens.Clear();
		}
		Canceled = true;
	}
	public override string ToString()
	{
		return string.Format("DealGameOperation\n{0}", _gameData.ToString());
	}
}
