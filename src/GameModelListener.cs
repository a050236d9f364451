/*
 * Turns game-model notifications into queued view animations. ObserveNotifications(true) registers
 * one private handler per NotificationType with the NotificationCenter singleton, and false
 * removes the same pairs. Each handler reads the GameData carried in the notification's userInfo,
 * builds operations aimed at gameView, and appends them to animationQueue. Both public fields must
 * be assigned before any subscribed notification fires: every handler calls animationQueue.Add
 * without a null check, and gameView is handed to each operation. Within a handler, the order of
 * the Add calls is the order the operations sit in the queue, so reordering them changes the
 * sequence the player sees.
 */
using System;
using UnityEngine;

public class GameModelListener
{
	/// <summary>
	/// The view every queued operation is built against; handlers pass it through to operations and
	/// never read it themselves.
	/// </summary>
	public GameView gameView;
	/// <summary>
	/// Receives every operation this class creates; it must be non-null before any subscribed
	/// notification arrives.
	/// </summary>
	public OperationQueue animationQueue;
	
	public GameModelListener()
	{
	}
	
	/// <summary>
	/// Subscribes or unsubscribes all handlers as a group. The add and remove branches list the
	/// same handler and type pairs, so a new notification must be added to both branches; a pair
	/// listed only in the add branch would not be removed by passing false.
	/// </summary>
	public void ObserveNotifications(bool observe)
	{
		if(observe)
		{
			NotificationCenter.Instance.AddListener(LayoutGameViewForGameData,NotificationType.LayoutGame);
			NotificationCenter.Instance.AddListener(AnimateShowBonesOnBoard,NotificationType.AnimateShowBonesOnBoardOperation);
			NotificationCenter.Instance.AddListener(AnimateHideBonesOnBoardForNextGame,NotificationType.AnimateHideBonesOnBoardForNextGameOperation);
			NotificationCenter.Instance.AddListener(NewRound,NotificationType.NewRound);
			NotificationCenter.Instance.AddListener(HandDealt,NotificationType.HandDealt);
			NotificationCenter.Instance.AddListener(GoodGuyWonRound,NotificationType.GoodGuyWonRound);
			NotificationCenter.Instance.AddListener(BadGuyWonRound,NotificationType.BadGuyWonRound);
			NotificationCenter.Instance.AddListener(NewTurn,NotificationType.NewTurn);
			NotificationCenter.Instance.AddListener(GameOver,NotificationType.GameOver);
			NotificationCenter.Instance.AddListener(GameQuitOrExpired,NotificationType.GameQuitOrExpired);
			NotificationCenter.Instance.AddListener(GoodGuyPlayedBone,NotificationType.GoodGuyPlayedBone);
			NotificationCenter.Instance.AddListener(BadGuyPlayedBone,NotificationType.BadGuyPlayedBone);
			NotificationCenter.Instance.AddListener(BoneyardScrambled,NotificationType.BoneyardScrambled);
			NotificationCenter.Instance.AddListener(GoodGuyDrewFromBoneyard,NotificationType.GoodGuyDrewFromBoneyard);
			NotificationCenter.Instance.AddListener(GoodGuyDrewFromBoneyardAndAPIApproved,NotificationType.GoodGuyDrewFromBoneyardAndAPIApproved);
			NotificationCenter.Instance.AddListener(BadGuyDrewFromBoneyard,NotificationType.BadGuyDrewFromBoneyard);
			NotificationCenter.Instance.AddListener(GoodGuyDroppedBone,NotificationType.GoodGuyDroppedBone);
			NotificationCenter.Instance.AddListener(GoodGuyDroppedBoneInBoneyard,NotificationType.GoodGuyDroppedBoneInBoneyard);
			NotificationCenter.Instance.AddListener(GoodGuyPassed,NotificationType.GoodGuyPassed);
			NotificationCenter.Instance.AddListener(BadGuyPassed,NotificationType.BadGuyPassed);
			NotificationCenter.Instance.AddListener(PlayAgain,NotificationType.PlayAgain);
			NotificationCenter.Instance.AddListener(LockedAndGoodGuyScored,NotificationType.LockedAndGoodGuyScored);
			NotificationCenter.Instance.AddListener(LockedAndBadGuyScored,NotificationType.LockedAndBadGuyScored);
			NotificationCenter.Instance.AddListener(GoodGuyScored,NotificationType.GoodGuyScored);
			NotificationCenter.Instance.AddListener(BadGuyScored,NotificationType.BadGuyScored);
			NotificationCenter.Instance.AddListener(BoneyardShouldHide,NotificationType.BoneyardShouldHide);
			NotificationCenter.Instance.AddListener(BoneyardShouldShow,NotificationType.BoneyardShouldShow);
			NotificationCenter.Instance.AddListener(ClearGameExceptBoard,NotificationType.ClearGameExceptBoard);
			NotificationCenter.Instance.AddListener(RemoteNotificationReceived,NotificationType.RemoteNotificationReceived);
		}
		else
		{
			NotificationCenter.Instance.RemoveListener(LayoutGameViewForGameData,NotificationType.LayoutGame);
			NotificationCenter.Instance.RemoveListener(AnimateShowBonesOnBoard,NotificationType.AnimateShowBonesOnBoardOperation);
			NotificationCenter.Instance.RemoveListener(AnimateHideBonesOnBoardForNextGame,NotificationType.AnimateHideBonesOnBoardForNextGameOperation);
			NotificationCenter.Instance.RemoveListener(NewRound,NotificationType.NewRound);
			NotificationCenter.Instance.RemoveListener(HandDealt,NotificationType.HandDealt);
			NotificationCenter.Instance.RemoveListener(GoodGuyWonRound,NotificationType.GoodGuyWonRound);
			NotificationCenter.Instance.RemoveListener(BadGuyWonRound,NotificationType.BadGuyWonRound);
			NotificationCenter.Instance.RemoveListener(NewTurn,NotificationType.NewTurn);
			NotificationCenter.Instance.RemoveListener(GameOver,NotificationType.GameOver);
			NotificationCenter.Instance.RemoveListener(GameQuitOrExpired,NotificationType.GameQuitOrExpired);
			NotificationCenter.Instance.RemoveListener(GoodGuyPlayedBone,NotificationType.GoodGuyPlayedBone);
			NotificationCenter.Instance.RemoveListener(BadGuyPlayedBone,NotificationType.BadGuyPlayedBone);
			NotificationCenter.Instance.RemoveListener(BoneyardScrambled,NotificationType.BoneyardScrambled);
			NotificationCenter.Instance.RemoveListener(GoodGuyDrewFromBoneyard,NotificationType.GoodGuyDrewFromBoneyard);
			NotificationCenter.Instance.RemoveListener(GoodGuyDrewFromBoneyardAndAPIApproved,NotificationType.GoodGuyDrewFromBoneyardAndAPIApproved);
			NotificationCenter.Instance.RemoveListener(BadGuyDrewFromBoneyard,NotificationType.BadGuyDrewFromBoneyard);
			NotificationCenter.Instance.RemoveListener(GoodGuyDroppedBone,NotificationType.GoodGuyDroppedBone);
			NotificationCenter.Instance.RemoveListener(GoodGuyDroppedBoneInBoneyard,NotificationType.GoodGuyDroppedBoneInBoneyard);
			NotificationCenter.Instance.RemoveListener(GoodGuyPassed,NotificationType.GoodGuyPassed);
			NotificationCenter.Instance.RemoveListener(BadGuyPassed,NotificationType.BadGuyPassed);
			NotificationCenter.Instance.RemoveListener(PlayAgain,NotificationType.PlayAgain);
			NotificationCenter.Instance.RemoveListener(LockedAndGoodGuyScored,NotificationType.LockedAndGoodGuyScored);
			NotificationCenter.Instance.RemoveListener(LockedAndBadGuyScored,NotificationType.LockedAndBadGuyScored);
			NotificationCenter.Instance.RemoveListener(GoodGuyScored,NotificationType.GoodGuyScored);
			NotificationCenter.Instance.RemoveListener(BadGuyScored,NotificationType.BadGuyScored);
			NotificationCenter.Instance.RemoveListener(BoneyardShouldHide,NotificationType.BoneyardShouldHide);
			NotificationCenter.Instance.RemoveListener(BoneyardShouldShow,NotificationType.BoneyardShouldShow);
			NotificationCenter.Instance.RemoveListener(ClearGameExceptBoard,NotificationType.ClearGameExceptBoard);
			NotificationCenter.Instance.RemoveListener(RemoteNotificationReceived,NotificationType.RemoteNotificationReceived);
		}
	}
	
	private void LayoutGameViewForGameData(Notification note)
	{
		// The explicit cast yields null only when userInfo is null, and that is the case this
		// guard returns on; a userInfo of any other type throws InvalidCastException before the
		// check is reached.
		var gameData = (GameData)note.userInfo;
		if(gameData == null)
		{
			return;
		}

		// A full HUD reset is queued ahead of the full game layout, so both HUD and layout are
		// rebuilt with every flag set for this event.
		var resetLayoutFlags = ResetHUDOperation.LayoutFlags.All;
		var resetOp = new ResetHUDOperation(gameData,gameView,resetLayoutFlags);
		animationQueue.Add(resetOp);

		var gameLayoutFlags = LayoutGameOperation.LayoutFlags.All;
		var layoutOp = new LayoutGameOperation(gameData,gameView,gameLayoutFlags);
		animationQueue.Add(layoutOp);
	}
	
	private void AnimateShowBonesOnBoard(Notification note)
	{
		var gameData = (GameData)note.userInfo;
		if(gameData == null)
		{
			return;
		}
		
		var op = new AnimateShowBonesOnBoardOperation(gameData,gameView);
		animationQueue.Add(op);
	}

	private void AnimateHideBonesOnBoardForNextGame(Notification note)
	{
		var gameData = (GameData)note.userInfo;
		if(gameData == null)
		{
			return;
		}

		// The trailing true is passed straight to AnimateHideBonesOnBoardOperation; this handler
		// is the only place here that builds that operation.
		var op = new AnimateHideBonesOnBoardOperation(gameData,gameView,true);
		animationQueue.Add(op);
	}
	
	private void NewRound(Notification note)
	{
		// Ignores userInfo entirely; false sits in the same argument slot where PlayerWonRound
		// passes its isGoodGuy side.
		var op = new JuiceboxOperation(gameView,false,JuiceboxOperation.Type.NewRound);
		animationQueue.Add(op);
	}
	
	private void HandDealt(Notification note)
	{
		var gameData = (GameData)note.userInfo;

		// boneyard is layed out when we get the hand event
		var layoutFlags = LayoutGameOperation.LayoutFlags.Boneyard;
		var op = new LayoutGameOperation(gameData,gameView,layoutFlags);
		animationQueue.Add(op);

		// Dealing is queued between the boneyard layout and the full HUD reset, so the reset is
		// the last operation queued for a dealt hand.
		var dealGame = new DealGameOperation(gameData,gameView);
		animationQueue.Add(dealGame);
		
		// reset the game
		var resetLayoutFlags = ResetHUDOperation.LayoutFlags.All;
		var resetOp = new ResetHUDOperation(gameData,gameView,resetLayoutFlags);
		animationQueue.Add(resetOp);
	}
	
	private void GoodGuyWonRound(Notification note)
	{
		PlayerWonRound(note,true);
	}
	
	private void BadGuyWonRound(Notification note)
	{
		PlayerWonRound(note,false);
	}
	
	/// <summary>
	/// Shared by both round-win notifications, with isGoodGuy choosing the winning side for the
	/// juicebox and the domino animation. The queue order is juicebox, board clear, domino
	/// animation, then a player-only HUD reset built with the extra true argument.
	/// </summary>
	private void PlayerWonRound(Notification note, bool isGoodGuy)
	{
		var gameData = (GameData)note.userInfo;

		// juicebox everywhere
		var juiceboxOp = new JuiceboxOperation(gameView,isGoodGuy,JuiceboxOperation.Type.Domino);
		animationQueue.Add(juiceboxOp);
		
		// clear the board
		var clearBoardOp = new ClearBoardOperation(gameData,gameView,true);
		animationQueue.Add(clearBoardOp);
		
		// animate the domino move
		var op = new DominoAnimationOperation(gameData,gameView,true,isGoodGuy);
		animationQueue.Add(op);
		
		// update the player
		var resetLayoutFlags = ResetHUDOperation.LayoutFlags.Player;
		var resetOp = new ResetHUDOperation(gameData,gameView,resetLayoutFlags,true);
		animationQueue.Add(resetOp);
	}
	
	private void NewTurn(Notification note)
	{
		var gameData = (GameData)note.userInfo;
		
		// reset the player
		var resetLayoutFlags = ResetHUDOperation.LayoutFlags.Player;
		var resetOp = new ResetHUDOperation(gameData,gameView,resetLayoutFlags);
		animationQueue.Add(resetOp);

		// A pause of 1.0 is appended behind the player reset only when it is not the good guy's
		// turn; on the good guy's turn the queue receives the reset alone.
		if(!gameData.IsGoodGuysTurn)
		{
			var delayOp = new PauseOperation(1.0f);
			animationQueue.Add(delayOp);
		}
	}
	
	private void GameOver(Notification note)
	{
		var gameData = (GameData)note.userInfo;

		// animate the game over state
		var gameOverOp = new ShowGameOverOperation(gameData,gameView);
		// The game-over display is queued before the player HUD reset for this event.
		animationQueue.Add(gameOverOp);

		var resetLayoutFlags = ResetHUDOperation.LayoutFlags.Player;
		var resetOp = new ResetHUDOperation(gameData,gameView,resetLayoutFlags);
		animationQueue.Add(resetOp);
	}

	void GameQuitOrExpired(Notification note)
	{
		var op = new ShowGameQuitOrExpiredOperation(gameView);
		animationQueue.Add(op);
	}
	
	private void GoodGuyPlayedBone(Notification note)
	{
		var gameData = (GameData)note.userInfo;
		
		// animate the bone played
		var layoutFlags = LayoutGameOperation.LayoutFlags.GoodGuy|LayoutGameOperation.LayoutFlags.Board;
		// This trailing true appears on every hand or board layout that follows a move, while the
		// start-up, deal-time and scramble layouts use the three-argument form. The played-bone
		// handlers differ only in the hand flag combined with Board (GoodGuy here, BadGuy below),
		// and both then refresh just the board count in the HUD.
		var op = new LayoutGameOperation(gameData,gameView,layoutFlags,true);
		animationQueue.Add(op);
		
		var resetLayoutFlags = ResetHUDOperation.LayoutFlags.BoardCount;
		var resetOp = new ResetHUDOperation(gameData,gameView,resetLayoutFlags);
		animationQueue.Add(resetOp);
	}
	
	private void BadGuyPlayedBone(Notification note)
	{
		var gameData = (GameData)note.userInfo;
		
		// animate the bone played
		var layoutFlags = LayoutGameOperation.LayoutFlags.BadGuy|LayoutGameOperation.LayoutFlags.Board;
		var op = new LayoutGameOperation(gameData,gameView,layoutFlags,true);
		animationQueue.Add(op);
		
		var resetLayoutFlags = ResetHUDOperation.LayoutFlags.BoardCount;
		var resetOp = new ResetHUDOperation(gameData,gameView,resetLayoutFlags);
		animationQueue.Add(resetOp);
	}
	
	private void BoneyardScrambled(Notification note)
	{
		var gameData = (GameData)note.userInfo;
		
		var layoutFlags = LayoutGameOperation.LayoutFlags.Boneyard;
		var op = new LayoutGameOperation(gameData,gameView,layoutFlags);
		animationQueue.Add(op);
	}
	
	private void GoodGuyDrewFromBoneyard(Notification note)
	{
		var gameData = (GameData)note.userInfo;
		
		// Each draw handler lays out the drawing hand together with the boneyard, refreshes the
		// boneyard count, then appends a 0.4 pause. BadGuyDrewFromBoneyard mirrors this with the
		// BadGuy flag.
		var layoutFlags = LayoutGameOperation.LayoutFlags.GoodGuy|LayoutGameOperation.LayoutFlags.Boneyard;
		var op = new LayoutGameOperation(gameData,gameView,layoutFlags,true);
		animationQueue.Add(op);
		
		var resetLayoutFlags = ResetHUDOperation.LayoutFlags.BoneyardCount;
		var resetOp = new ResetHUDOperation(gameData,gameView,resetLayoutFlags);
		animationQueue.Add(resetOp);

		var pauseOp = new PauseOperation(0.4f);
		animationQueue.Add(pauseOp);
	}
	
	private void BadGuyDrewFromBoneyard(Notification note)
	{
		var gameData = (GameData)note.userInfo;
		
		var layoutFlags = LayoutGameOperation.LayoutFlags.BadGuy|LayoutGameOperation.LayoutFlags.Boneyard;
		var op = new LayoutGameOperation(gameData,gameView,layoutFlags,true);
		animationQueue.Add(op);
		
		var resetLayoutFlags = ResetHUDOperation.LayoutFlags.BoneyardCount;
		var resetOp = new ResetHUDOperation(gameData,gameView,resetLayoutFlags);
		animationQueue.Add(resetOp);

		var pauseOp = new PauseOperation(0.4f);
		animationQueue.Add(pauseOp);
	}
	
	private void GoodGuyDrewFromBoneyardAndAPIApproved(Notification note)
	{
		var gameData = (GameData)note.userInfo;
		
		var layoutFlags = LayoutGameOperation.LayoutFlags.GoodGuy;
		// Unlike GoodGuyDrewFromBoneyard, this lays out only the good guy's hand and not the
		// boneyard, uses the five-argument constructor with two true flags, and queues no pause.
		var op = new LayoutGameOperation(gameData,gameView,layoutFlags,true,true);
		animationQueue.Add(op);
		
		var resetLayoutFlags = ResetHUDOperation.LayoutFlags.BoneyardCount;
		var resetOp = new ResetHUDOperation(gameData,gameView,resetLayoutFlags);
		animationQueue.Add(resetOp);
	}
	
	private void GoodGuyDroppedBone(Notification note)
	{
		var gameData = (GameData)note.userInfo;
		
		var layoutFlags = LayoutGameOperation.LayoutFlags.GoodGuy;
		// Same layout call as GoodGuyDrewFromBoneyardAndAPIApproved, but no HUD reset follows it.
		var op = new LayoutGameOperation(gameData,gameView,layoutFlags,true,true);
		animationQueue.Add(op);
	}
	
	private void GoodGuyDroppedBoneInBoneyard(Notification note)
	{
		var gameData = (GameData)note.userInfo;
		
		var layoutFlags = LayoutGameOperation.LayoutFlags.Boneyard;
		// Boneyard-only counterpart of GoodGuyDroppedBone, built with the same two true flags.
		var op = new LayoutGameOperation(gameData,gameView,layoutFlags,true,true);
		animationQueue.Add(op);
	}
	
	private void GoodGuyPassed(Notification note)
	{
		var gameData = (GameData)note.userInfo;
		
		var layoutFlags = LayoutGameOperation.LayoutFlags.GoodGuy;
		// Only the good guy's pass re-lays out his hand before the pass juicebox; BadGuyPassed
		// skips that layout and queues just the juicebox and the player reset.
		var op = new LayoutGameOperation(gameData,gameView,layoutFlags,true);
		animationQueue.Add(op);
		
		// animate the juicebox
		var juiceboxOp = new JuiceboxOperation(gameView,true,JuiceboxOperation.Type.Pass);
		animationQueue.Add(juiceboxOp);
		
		var resetLayoutFlags = ResetHUDOperation.LayoutFlags.Player;
		var resetOp = new ResetHUDOperation(gameData,gameView,resetLayoutFlags);
		animationQueue.Add(resetOp);
	}
	
	private void BadGuyPassed(Notification note)
	{
		var gameData = (GameData)note.userInfo;
		
		// animate the juicebox
		var juiceboxOp = new JuiceboxOperation(gameView,false,JuiceboxOperation.Type.Pass);
		animationQueue.Add(juiceboxOp);
		
		var resetLayoutFlags = ResetHUDOperation.LayoutFlags.Player;
		var resetOp = new ResetHUDOperation(gameData,gameView,resetLayoutFlags);
		animationQueue.Add(resetOp);
	}
	
	private void PlayAgain(Notification note)
	{
		// animate the juicebox
		var juiceboxOp = new JuiceboxOperation(gameView,false,JuiceboxOperation.Type.PlayAgain);
		animationQueue.Add(juiceboxOp);
	}
	
	private void LockedAndGoodGuyScored(Notification note)
	{
		ShowLocked(note,true);
	}
	
	private void LockedAndBadGuyScored(Notification note)
	{
		ShowLocked(note,false);
	}
	
	/// <summary>
	/// Shared by the two locked-and-scored notifications. It has the same four-step shape as
	/// PlayerWonRound, but uses the Locked juicebox type and LockedRoundAnimationOperation in place
	/// of DominoAnimationOperation.
	/// </summary>
	private void ShowLocked(Notification note, bool isGoodGuy)
	{
		var gameData = (GameData)note.userInfo;
		
		// juicebox everywhere
		var juiceboxOp = new JuiceboxOperation(gameView,isGoodGuy,JuiceboxOperation.Type.Locked);
		animationQueue.Add(juiceboxOp);
		
		// clear the board
		var clearBoardOp = new ClearBoardOperation(gameData,gameView,true);
		animationQueue.Add(clearBoardOp);
		
		// animate the domino move
		var op = new LockedRoundAnimationOperation(gameData,gameView,true,isGoodGuy);
		animationQueue.Add(op);
		
		// update the player
		var resetLayoutFlags = ResetHUDOperation.LayoutFlags.Player;
		var resetOp = new ResetHUDOperation(gameData,gameView,resetLayoutFlags,true);
		animationQueue.Add(resetOp);
	}
	
	private void GoodGuyScored(Notification note)
	{
		PlayerScored(note,true);
	}
	
	private void BadGuyScored(Notification note)
	{
		PlayerScored(note,false);
	}
	
	/// <summary>
	/// Maps gameData.MostRecentScore onto a juicebox type, then queues a PlayerScoredOperation
	/// followed by a player HUD reset with the extra true argument.
	/// </summary>
	private void PlayerScored(Notification note, bool isGoodGuy)
	{
		var gameData = (GameData)note.userInfo;

		// depending on how much was scored, decide how much juicebox to throw out there
		var juiceboxType = JuiceboxOperation.Type.None;
		int score = gameData.MostRecentScore;
		// Only the exact values 5, 10, 15, 20, 25, 30 and 35 pick a juicebox type. Any other
		// score, such as 0, 12 or 40, leaves Type.None, and the scored operation is still queued
		// with that value. For example, a MostRecentScore of 15 selects FifteenPoints.
		switch(score)
		{
		case 5:
			juiceboxType = JuiceboxOperation.Type.FivePoints;
			break;
		case 10:
			juiceboxType = JuiceboxOperation.Type.TenPoints;
			break;
		case 15:
			juiceboxType = JuiceboxOperation.Type.FifteenPoints;
			break;
		case 20:
			juiceboxType = JuiceboxOperation.Type.TwentyPoints;
			break;
		case 25:
			juiceboxType = JuiceboxOperation.Type.TwentyFivePoints;
			break;
		case 30:
			juiceboxType = JuiceboxOperation.Type.ThirtyPoints;
			break;
		case 35:
			juiceboxType = JuiceboxOperation.Type.ThirtyFivePoints;
			break;
		default:
			break;
		}

		// score, juice, and animate the player
		var op = new PlayerScoredOperation(gameData, gameView, juiceboxType, isGoodGuy);
		animationQueue.Add(op);
		
		// update the player
		var resetLayoutFlags = ResetHUDOperation.LayoutFlags.Player;
		var resetOp = new ResetHUDOperation(gameData,gameView,resetLayoutFlags,true);
		animationQueue.Add(resetOp);
	}
	
	private void BoneyardShouldHide(Notification note)
	{
		// animate the boneyard thingy
		var op = new ShowBoneyardOperation(gameView,false);
		animationQueue.Add(op);
	}
	
	private void BoneyardShouldShow(Notification note)
	{
		// animate the boneyard thingy
		var op = new ShowBoneyardOperation(gameView,true);
		animationQueue.Add(op);
	}
	
	private void ClearGameExceptBoard(Notification note)
	{
		var gameData = (GameData)note.userInfo;
		
		// The clear is queued before the reset, and the reset receives null instead of gameData
		// while still using the All flags.
		var clearGameOp = new ClearGameOperation(gameData,gameView);
		animationQueue.Add(clearGameOp);
		
		var resetLayoutFlags = ResetHUDOperation.LayoutFlags.All;
		var resetOp = new ResetHUDOperation(null,gameView,resetLayoutFlags);
		animationQueue.Add(resetOp);
	}

	void RemoteNotificationReceived(Notification note)
	{
	}
}
