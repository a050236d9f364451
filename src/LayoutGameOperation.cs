/*
 * Moves bone views to match the game data for the parts chosen by flags: the player's hand, the
 * opponent's hand, the boneyard and the board. StartTweens walks each chosen part and passes every
 * bone to UpdateBoneView. That method either snaps the view into place or, when animated, starts a
 * 0.4-second tween kept in _tweens. Run only starts this work and then yields every frame.
 * Completion is signalled through Completed, either at the end of StartTweens or when
 * TweenFinished sees the last tween end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LayoutGameOperation : DataDependentGameViewOperation
{
	private bool _layoutGoodGuy;
	private bool _layoutBadGuy;
	private bool _layoutBoard;
	private bool _layoutBoneyard;
	private bool _animated;
	/// <summary>
	/// When this is false, a bone that keeps its parent arrives silently. In multiplayer it also
	/// picks which analytics label the player-hand layout sends.
	/// </summary>
	private bool _playSoundForDroppedBone;

	/// <summary>
	/// Tweens still running. The list is created on the first animated move, so it stays null when
	/// nothing animates.
	/// </summary>
	private List<GoTween> _tweens;

	public LayoutGameOperation(GameData gameData, GameView gameView, LayoutFlags flags, bool animated = false, bool playSoundForDroppedBone = false) : base(gameData, gameView)
	{
		if ((flags & LayoutFlags.GoodGuy) == LayoutFlags.GoodGuy) {
			_layoutGoodGuy = true;
		}

		if ((flags & LayoutFlags.BadGuy) == LayoutFlags.BadGuy) {
			_layoutBadGuy = true;
		}

		if ((flags & LayoutFlags.Board) == LayoutFlags.Board) {
			_layoutBoard = true;
		}

		if ((flags & LayoutFlags.Boneyard) == LayoutFlags.Boneyard) {
			_layoutBoneyard = true;
		}

		_animated = animated;
		_playSoundForDroppedBone = playSoundForDroppedBone;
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
		if (_layoutGoodGuy) {
			if(GameController.Instance.IsMultiplayer) {
				if(_playSoundForDroppedBone) {
					AnalyticsManager.Instance.TrackEvent(AnalyticsKey.CheatDebugging, new string[]{AnalyticsKey.CheatDebuggingEvent, "layout-good-guy-api-approved"});
				} else {
					AnalyticsManager.Instance.TrackEvent(AnalyticsKey.CheatDebugging, new string[]{AnalyticsKey.CheatDebuggingEvent, "layout-good-guy"});
				}
			}

			// Index of the first bone in the data that the hand view does not yet hold. It is
			// captured before the hand is updated, so the scroll can bring that new bone into
			// view.
			int? firstPosition = null;
			
			for (int i = 0; i < _gameData.GoodGuy.Bones.Count; i++) {
				Bone bone = _gameData.GoodGuy.Bones[i];
				BoneView boneView = BoneViews.instance.BoneViewForBone(bone);
				if (!_gameView.playerHand.Contains(boneView)) {
					firstPosition = i;
					break;
				}
			}

			_gameView.playerHand.UpdateWithGameData(_gameData);
			
			if (firstPosition != null) {
			    _gameView.playerHand.SetScrollPositionToSeeBoneViewAtPosition(firstPosition ?? 0);	
			}

			for (int i = 0; i < _gameData.GoodGuy.Bones.Count; i++) {
				Bone bone = _gameData.GoodGuy.Bones[i];
				BoneView boneView = BoneViews.instance.BoneViewForBone(bone);
				boneView.GetComponent<Collider2D>().enabled = true;

				BoneView.PlacementInfo placementInfo = _gameView.playerHand.PlacementForBoneViewAtIndex(i);
				// Hand bones are activated before moving (start visible 1) and keep their
				// visibility at the end (-1). Facing mode 0 is applied to them.
				UpdateBoneView(boneView, boneView.Position, placementInfo.position, placementInfo.position, placementInfo.depth, Orientation.TopUp, placementInfo.scale, 0, _gameView.playerHand.CachedTransform, 1, -1, BoneView.ShadowMode.None, AudioManager.Sound.BoneToHand);
				boneView.UIItem.UpdateParent();
			}
		}

		if (_layoutBadGuy) {
			// Hides nubbins beyond the opponent's current bone count. Those within the count are
			// reactivated in LayoutBadGuyNubbins.
			for (int i = 0; i < _gameView.BadGuyHandBoneNubbins.Count; i++) {
				var content = _gameView.BadGuyHandBoneNubbins[i];
				if(i >= _gameData.BadGuy.Bones.Count && content.activeSelf) {
					content.SetActive(false);
				}
			}

			for (int i = 0; i < _gameData.BadGuy.Bones.Count; i++) {
				Bone bone = _gameData.BadGuy.Bones[i];
				BoneView boneView = BoneViews.instance.BoneViewForBone(bone);
				
				Vector2 pos = _gameView.PositionForBadGuyBoneNubbin(i).ToVector2();
				// Each opponent bone travels toward the last occupied slot. On completion it jumps
				// to its own slot and is deactivated (end visible 0), because target and end
				// positions differ.
				Vector2 backPos = _gameView.PositionForBadGuyBoneNubbin(_gameData.BadGuy.Bones.Count - 1).ToVector2();
				UpdateBoneView(boneView, boneView.Position, backPos, pos, BoneView.DepthOrder.OpponentBone, Orientation.TopUp, GameLayout.BoneViewScale.BadGuyHand, 1, _gameView.OpponentHandTrans, -1, 0, BoneView.ShadowMode.None, AudioManager.Sound.BoneToHand);
				boneView.UIItem.RemoveParent();
			}
		}

		// The loop reads Domino.BoneyardSize entries, so a non-empty boneyard list must hold at
		// least that many, placeholders included.
		if (_layoutBoneyard && _gameData.Boneyard.Count != 0) {
			for (int i = 0; i < Domino.BoneyardSize; i++) {
				Bone bone = _gameData.Boneyard[i];

				// don't attempt to display a BoneView for this placeholder
				if(bone.IsABoneyardSpace) {
					continue;
				}

				BoneView boneView = BoneViews.instance.BoneViewForBone(bone);
				boneView.GetComponent<Collider2D>().enabled = true;
				Vector2 pos = GameView.PositionForBoneyardBoneView(i).ToVector2();
				UpdateBoneView(boneView, boneView.Position, pos, pos, BoneView.DepthOrder.BoneyardBone, Orientation.TopUp, GameLayout.BoneViewScale.Boneyard, 1, _gameView.BoneyardTransform, 1, -1, BoneView.ShadowMode.None, AudioManager.Sound.None);
				boneView.UIItem.RemoveParent();
			}
		}

		if (_layoutBoard) {
			// Runs before the loop, which moves each bone to its LayoutTestPosition and
			// LayoutTestOrientation.
			_gameView.LayoutBoardForGameData(_gameData);

			_gameData.Board.ForEachBone((Bone bone, BranchSide branchSide, int branchIndex) => {	
				BoneView boneView = BoneViews.instance.BoneViewForBone(bone);

				// AnimateAndLockDownBoard may reset parent to OpponentHand to avoid one bone parented to another, but needs to maintain original scale
				if(boneView.CachedTransform.parent != _gameView.BoardView.BoneParent) {
					boneView.GetComponent<Collider2D>().enabled = false;
					// For example, with board zoom 2, a scale of 1 becomes 0.5 before the tween to
					// board scale. The collider is also disabled for bones not yet under the
					// board.
					boneView.Scale *= (1.0f / _gameView.BoardView.Zoomable.Scale);
				}

                Vector2 pos = boneView.Position;
				if(boneView.CachedTransform.parent == _gameView.OpponentHandTrans) {
		 			// A bone coming from the opponent's hand starts its flight from the slot just
		 			// past the last remaining opponent bone.
		 			pos = _gameView.PositionForBadGuyBoneNubbin(_gameData.BadGuy.Bones.Count).ToVector2();
		 		}
				
				UpdateBoneView(boneView, pos, boneView.LayoutTestPosition, boneView.LayoutTestPosition, BoneView.DepthOrder.BoardBone, boneView.LayoutTestOrientation, GameLayout.BoneViewScale.Board, 0, _gameView.BoardView.BoneParent, 1, -1, BoneView.ShadowMode.OnBoard, AudioManager.Sound.BoneToBoard);
				boneView.UIItem.RemoveParent();
			});

			_gameView.ZoomBoardForGameData(_gameData, _animated);
		}

		// Without animation, or when every bone was already in place so no tween started, the
		// operation completes here. Otherwise TweenFinished completes it.
		if (!_animated || _tweens == null) {
			Completed = true;
		}
	}

	/// <summary>
	/// Moves one bone view from startingPosition toward targetPosition and finishes at endPosition.
	/// For facingInt, startVisible and endVisible, -1 means leave unchanged. For visibility, 0 and
	/// 1 mean inactive and active. Any other facingInt is cast to FacingMode.
	/// </summary>
	private void UpdateBoneView(BoneView boneView, Vector2 startingPosition, Vector2 targetPosition, Vector2 endPosition, float depth, Orientation orientation, float scale, int facingInt, Transform parent, int startVisible, int endVisible, BoneView.ShadowMode shadowMode, AudioManager.Sound sound)
	{	
		// Exits early when the bone already has this parent, lies within one unit of its end
		// position, and has this orientation, this scale (within 0.0001) and a matching or ignored
		// facing. In that case only depth is refreshed and no tween starts.
		if (parent == boneView.CachedTransform.parent && Vector2.Distance(startingPosition, endPosition) < 1.0f && boneView.Orientation == orientation && MathHelper.Approximately(boneView.Scale, scale, 0.0001f)) {
			if (facingInt == -1 || (int)boneView.Facing == facingInt) {
				boneView.Depth = depth;
				return;
			}
		}

		if (startVisible == 1) {
			boneView.gameObject.SetActive(true);
		}
		else if (startVisible == 0) {
			boneView.gameObject.SetActive(false);
		}

		if (boneView.Position != startingPosition) {
			boneView.Position = startingPosition;
		}

		bool sameParent = true;
		if (boneView.CachedTransform.parent != parent) {
			boneView.UpdateToParentPosition(parent);
			sameParent = false;
		}
		else if (!_playSoundForDroppedBone) {
			sound = AudioManager.Sound.None;
		}
		
		BoneView.FacingMode facing = (BoneView.FacingMode)facingInt;

		if (facingInt == -1) {
			facing = boneView.Facing;
		}
		
		if (_animated) {
			if (_tweens == null) {
				_tweens = new List<GoTween>();
			}

			// Killing tweens on both the view and its transform stops an earlier layout from
			// continuing to move this bone.
			Go.killAllTweensWithTarget(boneView);
			Go.killAllTweensWithTarget(boneView.CachedTransform);

			float startOrientation = BoneView.RotationForOrientation(boneView.Orientation);
			float targetOrientation = BoneView.RotationForOrientation(orientation);

			// Rotation is tweened relatively, so the difference is wrapped into the range -180 to
			// 180 to take the shorter way round. For example, going from 270 to 0 gives -270,
			// which becomes 90.
			float angle = targetOrientation - startOrientation;
			if (angle > 180.0f) {
				angle -= 360.0f;
			}

			if (angle < -180.0f) {
				angle += 360.0f;
			}

			GoTween tween = Go.to(boneView, 0.4f, new GoTweenConfig()
				.vector2Prop("Position", targetPosition)
				.floatProp("Rotation", angle, true)
				.floatProp("Scale", scale)
				.floatProp("AboveBoardShadowOffset", 2.0f)
				.setEaseType(GoEaseType.Linear)
				.onBegin((AbstractGoTween s) => {
					// A bone changing parent is raised to selected-bone depth while it moves. It
					// gets its final depth on completion.
					if (!sameParent) {
						boneView.Depth = BoneView.DepthOrder.SelectedBone;
					}
					boneView.Facing = facing;
				})
				.onComplete((AbstractGoTween t) => {
					AudioManager.Instance.PlaySound(sound);
					if (endPosition != targetPosition) {
						boneView.Position = endPosition;
					}

					if (endVisible == 1) {
						boneView.CachedGameObject.SetActive(true);
					}
					else if (endVisible == 0) {
						boneView.CachedGameObject.SetActive(false);
					}

					boneView.Depth = depth;
					boneView.Shadow = shadowMode;
					boneView.ResetAlphaAndTint();
					TweenFinished(t);
				}));

			_tweens.Add(tween);
		} else {
			boneView.Position = endPosition;
			boneView.Orientation = orientation;
			boneView.Scale = scale;
			boneView.Facing = facing;
			boneView.Depth = depth;
			boneView.Shadow = shadowMode;
			boneView.ResetAlphaAndTint();

			if (endVisible == 1) {
				boneView.gameObject.SetActive(true);
			}
			else if (endVisible == 0) {
				boneView.gameObject.SetActive(false);
			}
			
			// In the immediate path the nubbins are refreshed after every bone. The animated path
			// does this once, when the last tween ends.
			LayoutBadGuyNubbins();
		}
	}

	public void TweenFinished(AbstractGoTween tween)
	{
		_tweens.Remove((GoTween)tween);

		// Completion is signalled only when the list empties, that is, after the last bone
		// arrives.
		if(_tweens.Count == 0) {
			Completed = true;
			LayoutBadGuyNubbins();
		}
	}

	public override void Cancel() {
        if (_tweens != null) {
	        foreach (GoTween tween in _tweens) {
                tween.destroy();
	        }
	        _tweens.Clear();
		}
		Canceled = true;
	}

	/// <summary>
	/// For each opponent bone, snaps its view to its own nubbin slot and makes sure that slot's
	/// nubbin object is active. Nubbins beyond the count were hidden earlier in StartTweens.
	/// </summary>
	private void LayoutBadGuyNubbins() {
		if (_layoutBadGuy) {
			for (int i = 0; i < _gameView.BadGuyHandBoneNubbins.Count; i++) {
				var content = _gameView.BadGuyHandBoneNubbins[i];
				if (i < _gameData.BadGuy.Bones.Count) {
					Bone bone = _gameData.BadGuy.Bones[i];
					BoneView boneView = BoneViews.instance.BoneViewForBone(bone);

					boneView.Position = _gameView.PositionForBadGuyBoneNubbin(i);
					if(!content.activeSelf) {
						content.SetActive(true);
					}
				}
			}
		}
	}

	public override string ToString()
	{
		return string.Format("LayoutGameOperation\n{0}", _gameData.ToString());
	}

	[Flags]
	public enum LayoutFlags
	{
		None 		 = 0,
		GoodGuy		 = 1 << 0,
		BadGuy		 = 1 << 1,
		Board		 = 1 << 2,
		/// <summary>
		/// Bit 3 is unused. All combines the four flags, giving the value 23.
		/// </summary>
		Boneyard	 = 1 << 4,
		All			 = GoodGuy | BadGuy | Board | Boneyard
	}
}
