/*
 * Runs the scripted domino tutorial on top of the AI game controller. The constructor builds an
 * ordered list of tutorial steps, and the active step is the TutorialStep index kept on
 * TutorialMatch. Game notifications and controller callbacks are turned into TutorialStepEvent
 * values and passed to TriggerTutorial. That method may advance the index and run the step's
 * action, such as showing a toast tip, forcing the next AI play or rigging a drawn bone. When no
 * step consumes an interrupted AI play, the AI is told to continue. Listening starts when the game
 * view appears and stops when it disappears.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TutorialGameControllerAgent : BaseAIGameControllerAgent {
	/// <summary>
	/// Steps are built once per agent instance. Which one is active is decided later, each time,
	/// from TutorialMatch.TutorialStep.
	/// </summary>
	public TutorialGameControllerAgent() {
		InitializeSteps();
	}
	
	/// <summary>
	/// Uses an "as" cast, so this is null if the controller's match is not a TutorialMatch. The
	/// members below assume it is one.
	/// </summary>
	public TutorialMatch TutorialMatch {
		get { return GameController.Match as TutorialMatch; }
	}
	/// <summary>
	/// SetupGame assigns the TutorialGame this reads. Before that, the cast yields null unless the
	/// controller already holds one.
	/// </summary>
	public TutorialGame TutorialGame {
		get { return GameController.game as TutorialGame; }
	}
	
	public override void GameDidAppear() {
		base.GameDidAppear();
		
		// Listening starts before SetupGame, so a NewTurn or HandDealt posted while the game is
		// created or loaded is already handled.
		StartListening();
		SetupGame();
		
		// Clicking Done on the tutorial game-over modal leaves the game without the quit
		// confirmation.
		this.GameView.tutorialGameOverModal.DidClickDone += DidClickDoneEventHandler;
	}
	public override void GameWillDisappear() {
		// Removes the listeners and the Done handler that GameDidAppear added, before the base
		// class tears down.
		StopListening();
		
		this.GameView.tutorialGameOverModal.DidClickDone -= DidClickDoneEventHandler;
		
		base.GameWillDisappear();
	}
	
	public override void ExitGame(ViewController viewController = null) {
		// A finished tutorial exits at once. An unfinished one asks for confirmation first.
		if (this.TutorialGame.IsOver) {
			ExitToViewController(viewController);
		} else {
			ConfirmExit(viewController);
		}
	}
	private void ConfirmExit(ViewController viewController) {
		Alert.Instance.Show("Quit Tutorial?", "Are you sure you want to quit your tutorial game? You can always start another.", "Cancel", "Exit",
			delegate(int buttonIndex) {
				// Only the second button (Exit) records TutorialQuit and leaves. Cancel does
				// nothing, so the game continues.
				if (buttonIndex == (int)Alert.Button.Two) {
					AnalyticsManager.Instance.TrackEvent(AnalyticsKey.TutorialQuit);
					ExitToViewController(viewController);
				}
			}
		);
	}
	private void ExitToViewController(ViewController viewController) {
		// The toast is dismissed first so a tutorial tip does not stay on screen after the game is
		// left.
		ToastTip.Instance.Dismiss();
		base.ExitGame(viewController);
	}
	
	public override void GameWon() {
		base.GameWon();
		
		int playerScore = AIGame.GoodGuy.Score;
		int aiScore = AIGame.BadGuy.Score;
		bool playerWon = false;
		
		// The comparison is strict, so a tie is tracked as a loss. For example, 50 to 50 sends
		// MatchDetailLoss.
		if (playerScore > aiScore) {
			playerWon = true;
		}
		
		AnalyticsManager.Instance.TrackMatchEvent(AnalyticsKey.TutorialComplete, TutorialMatch, playerWon ? AnalyticsKey.MatchDetailWin : AnalyticsKey.MatchDetailLoss);
	}
	
	private void DidClickDoneEventHandler() {
		ExitToViewController(null);
	}
	
	#region Game Flow
	
	private void SetupGame() {
		// A fresh TutorialGame is built for the match on every appearance. Null match data means a
		// new game; otherwise the saved state is loaded through the controller.
		GameController.game = new TutorialGame(TutorialMatch);
		
		if (TutorialMatch.data == null) {
			TutorialGame.NewGame();
		}
		else {
			GameController.LoadSavedGame();
		}
	}
	#endregion
	
	#region NotificationListening
	private void StartListening() {
		// AnimationQueueCompleted is what turns a pending _triggerPlayerWillPlay into the
		// PlayerWillPlay event.
		GameController.AnimationQueueHasCompleted += AnimationQueueCompleted;
		
		NotificationCenter.Instance.AddListener(new OnNotificationDelegate(NewTurn), NotificationType.NewTurn);		
		NotificationCenter.Instance.AddListener(new OnNotificationDelegate(HandDealt), NotificationType.HandDealt);
		
		NotificationCenter.Instance.AddListener(new OnNotificationDelegate(AIPlayInterrupted), NotificationType.AIPlayInterruptedForTutorial); 
		NotificationCenter.Instance.AddListener(new OnNotificationDelegate(GoodGuyPlayedBone), NotificationType.GoodGuyPlayedBone);
		
		NotificationCenter.Instance.AddListener(new OnNotificationDelegate(PlayerDidDraw), NotificationType.GoodGuyDrewFromBoneyard);
		NotificationCenter.Instance.AddListener(new OnNotificationDelegate(AIDidDraw), NotificationType.BadGuyDrewFromBoneyard);
		NotificationCenter.Instance.AddListener(new OnNotificationDelegate(AIWillDraw), NotificationType.AIWillDrawBone);
		
		NotificationCenter.Instance.AddListener(new OnNotificationDelegate(BoneViewStartedDrag), NotificationType.DraggableObjectStartedDrag);
		NotificationCenter.Instance.AddListener(new OnNotificationDelegate(BoneViewStoppedDrag), NotificationType.DraggableObjectStoppedDrag);
	}
	private void StopListening() {
		GameController.AnimationQueueHasCompleted -= AnimationQueueCompleted;
		
		// Each removal mirrors an AddListener call in StartListening, with the same handler and
		// notification type.
		NotificationCenter.Instance.RemoveListener(new OnNotificationDelegate(NewTurn), NotificationType.NewTurn);
		NotificationCenter.Instance.RemoveListener(new OnNotificationDelegate(HandDealt), NotificationType.HandDealt);
		
		NotificationCenter.Instance.RemoveListener(new OnNotificationDelegate(AIPlayInterrupted), NotificationType.AIPlayInterruptedForTutorial);
		NotificationCenter.Instance.RemoveListener(new OnNotificationDelegate(GoodGuyPlayedBone), NotificationType.GoodGuyPlayedBone);
		
		NotificationCenter.Instance.RemoveListener(new OnNotificationDelegate(PlayerDidDraw), NotificationType.GoodGuyDrewFromBoneyard);
		NotificationCenter.Instance.RemoveListener(new OnNotificationDelegate(AIDidDraw), NotificationType.BadGuyDrewFromBoneyard);
		NotificationCenter.Instance.RemoveListener(new OnNotificationDelegate(AIWillDraw), NotificationType.AIWillDrawBone);
		
		NotificationCenter.Instance.RemoveListener(new OnNotificationDelegate(BoneViewStartedDrag), NotificationType.DraggableObjectStartedDrag);
		NotificationCenter.Instance.RemoveListener(new OnNotificationDelegate(BoneViewStoppedDrag), NotificationType.DraggableObjectStoppedDrag);
	}
	
	// Notifications
	
	public void NewTurn(Notification note) {
		// This only sets a flag. PlayerWillPlay is raised later, when the animation queue
		// completes, so the tip appears after the turn's animations.
		if (TutorialGame.IsGoodGuysTurn) {
			// Player will play
			_triggerPlayerWillPlay = true;
		}
	}
	public void HandDealt(Notification note) {
		// Covers a turn that begins with a deal, the same way NewTurn covers later turns.
		if (TutorialGame.IsGoodGuysTurn) {
			// Player will play
			_triggerPlayerWillPlay = true;
		}
	}
	
	private void AnimationQueueCompleted() {
		if (_triggerPlayerWillPlay) {
			// The flag is cleared before triggering, so each NewTurn or HandDealt yields at most
			// one PlayerWillPlay, even if several animation queues complete.
			_triggerPlayerWillPlay = false;
			TriggerTutorial(TutorialStepEvent.PlayerWillPlay);
		}
	}
	
	private void AIPlayInterrupted(Notification note) {
		// The AI's move is paused here for the tutorial. If the current step consumes AIWillPlay,
		// its action must call ContinueAIPlay, either directly or after a timed tip. Otherwise the
		// AI is resumed here.
		if (!TriggerTutorial(TutorialStepEvent.AIWillPlay)) {
			TutorialGame.ContinueAIPlay();
		}
	}
	
	public void GoodGuyPlayedBone(Notification note) {
		TriggerTutorial(TutorialStepEvent.PlayerDidPlay);
	}
	
	public override void PlayerWillDraw(Bone bone) {
		// The bone the player chose is kept so that a PlayerWillDraw step can swap it out in
		// ForcePlayerDrawnBone.
		_drawnBone = bone;
		TriggerTutorial(TutorialStepEvent.PlayerWillDraw);
	}
	public void AIWillDraw(Notification note) {
		TriggerTutorial(TutorialStepEvent.AIWillDraw);
	}
	
	public void PlayerDidDraw(Notification note) {
		TriggerTutorial(TutorialStepEvent.PlayerDidDraw);
	}
	public void AIDidDraw(Notification note) {
		TriggerTutorial(TutorialStepEvent.AIDidDraw);
	}
	
	public void BoneViewStartedDrag(Notification note) {
		// _hideHighlightsOnDrag is set by the first tip and cleared once the player plays.
		// Highlights therefore hide during a drag only while that tip is up.
		if (_hideHighlightsOnDrag) {
			ToastTip.Instance.ShowHighlights(false);
		}
	}
	
	public void BoneViewStoppedDrag(Notification note) {
	    // The flag is read when the 0.3 s delay ends, not when the drag stops. If the drop was a
	    // play that cleared it, the highlights stay hidden.
	    AutoInstantiatingSingleton<CoroutineProxy>.Instance.DelayedLambda(0.3f, delegate() {
			if (_hideHighlightsOnDrag) {
				ToastTip.Instance.ShowHighlights(true);
			}
	    });
	}
	#endregion
	
	#region Invitations
	protected override void ExitGameFromInvite(Notification note) {
		// Accepted invitation triggered exiting the game
		MultiplayerMatch match = note.userInfo as MultiplayerMatch;
		
		// Only a MultiplayerMatch in userInfo leads anywhere. Any other notification payload is
		// ignored.
		if (match == null) {
			return;
		}
		
		// Follows the same rule as ExitGame: leave directly when the tutorial is over, otherwise
		// confirm first.
		if (TutorialGame.IsOver) {
			ToastTip.Instance.Dismiss();
			GoToInvitation(match);
		}
		else {
			Alert.Instance.Show("Accept & Quit?", "You have an invitation! Accepting the invitation will quit the tutorial game. Are you sure you want to? You can always start another.", "Cancel", "Exit",
				delegate(int buttonIndex) {
					if (buttonIndex == (int)Alert.Button.Two) {
						AnalyticsManager.Instance.TrackEvent(AnalyticsKey.TutorialQuit);
						ToastTip.Instance.Dismiss();
						GoToInvitation(match);
					}
				}
			);
		}
	}
	#endregion
	
	#region Tutorial Steps
	
	/// <summary>
	/// True only between the first tip and the player's first play. It is read by the drag
	/// handlers.
	/// </summary>
	private bool _hideHighlightsOnDrag;
	
	/// <summary>
	/// Set by NewTurn and HandDealt, and consumed by AnimationQueueCompleted.
	/// </summary>
	private bool _triggerPlayerWillPlay;
	
	/// <summary>
	/// The last bone the player chose to draw, as recorded by PlayerWillDraw.
	/// </summary>
	private Bone _drawnBone;
	
	/// <summary>
	/// Returns true only if the step that was current when the event arrived ran its trigger
	/// action. The step is fetched once, before incrementing, so the action that runs belongs to
	/// the step just passed. For example, at step 1 a PlayerDidPlay moves the index to 2 and then
	/// runs step 1's dismiss.
	/// </summary>
	private bool TriggerTutorial(TutorialStepEvent stepEvent) {
		TutorialStep step = GetCurrentStep();
		if (step == null) {
			return false;
		}
		IncrementTutorialStep(stepEvent, step);
		return TriggerAction(stepEvent, step);
	}
	
	/// <summary>
	/// Returns null once the index leaves the range 0 to Count-1. After the last of the 22 steps,
	/// every event returns false and the game plays on without tips.
	/// </summary>
	private TutorialStep GetCurrentStep() {
		if (_steps == null) {
			return null;
		}
		if (TutorialMatch.TutorialStep < 0) {
			return null;
		}
		if (TutorialMatch.TutorialStep >= _steps.Count) {
			return null;
		}
		return _steps[TutorialMatch.TutorialStep];
	}
	
	/// <summary>
	/// The index moves only on the step's incrementEvent. When that equals the trigger event, a
	/// false triggerCondition holds the step in place, as step 17 does until the player holds one
	/// bone. When the two events differ, as in the draw step, the index moves unconditionally.
	/// incrementAction runs on every matching event, even one the condition held back.
	/// </summary>
	private void IncrementTutorialStep(TutorialStepEvent stepEvent, TutorialStep step) {
		if (step.incrementEvent == stepEvent) {
			if (step.incrementEvent == step.triggerEvent) {
				if (ShouldTriggerTutorial(stepEvent, step)) {
					TutorialMatch.TutorialStep += 1;
				}
			}
			else {
				TutorialMatch.TutorialStep += 1;
			}
			if (step.incrementAction != null) {
				step.incrementAction();
			}
		}
	}
	
	private bool TriggerAction(TutorialStepEvent stepEvent, TutorialStep step) {
		// Uses the same test as the increment, so for a step whose two events match, advancing and
		// acting happen together.
		if (ShouldTriggerTutorial(stepEvent, step)) {
			step.triggerAction();
			return true;
		}
		return false;
	}
	
	private bool ShouldTriggerTutorial(TutorialStepEvent stepEvent, TutorialStep step) {
		if (step.triggerEvent != stepEvent) {
			return false;
		}
		// A missing condition counts as true.
		if (step.triggerCondition == null) {
			return true;
		}
		return step.triggerCondition();
	}
	
	// Forced Drawn Bone
	
	private void ForcePlayerDrawnBone(string boneKey) {
		Bone boneToForceDraw = new Bone(boneKey);
		// If the bone already chosen equals the forced one, no swap is needed.
		if (boneToForceDraw == _drawnBone) {
			return;
		}
		
		// The two views trade pips, so the view the player picked now shows the forced bone. Then
		// the boneyard entries are exchanged, so the model yields the forced bone and the chosen
		// bone takes its old slot.
		BoneView originalView = BoneViews.instance.BoneViewForBone(_drawnBone);
		BoneView forceView = BoneViews.instance.BoneViewForBone(boneToForceDraw);
		
		originalView.SetPips(boneToForceDraw.TopValue, boneToForceDraw.BottomValue);
		forceView.SetPips(_drawnBone.TopValue, _drawnBone.BottomValue);
		BoneViews.instance.Reset();
		
		int originalIndex = TutorialGame.Boneyard.IndexOf(_drawnBone);
		int forceIndex = TutorialGame.Boneyard.IndexOf(boneToForceDraw);
		TutorialGame.Boneyard[originalIndex] = TutorialGame.Boneyard[forceIndex];
		TutorialGame.Boneyard[forceIndex] = _drawnBone;
	}
	
	private void ForceAIDrawnBone(String boneKey) {
		Bone boneToForceDraw = new Bone(boneKey);
		
		// This only records the bone on TutorialGame. This agent does not touch the boneyard for
		// the AI.
		TutorialGame.boneToForceDraw = boneToForceDraw;
	}
	
	// Tip Highlights
	
	private void AddBoneHighlightToTip(ToastTipItem tipItem, string boneKey, float boneScale, bool isSideways = false) {
		AddBoneHighlightToTip(tipItem, boneKey, boneScale, Vector2.zero, isSideways);
	}
	
	/// <summary>
	/// The highlight is the scaled bone size stretched 1.58 times wide and 1.28 times tall, with
	/// the axes swapped for a sideways bone. For example, (40, 80) gives (63.2, 102.4), or (102.4,
	/// 63.2) when sideways. The Vector3 argument converts implicitly to Vector2.
	/// </summary>
	private void AddBoneHighlightToTip(ToastTipItem tipItem, string boneKey, float boneScale, Vector2 offset, bool isSideways = false) {
		BoneView boneView = BoneViews.instance.BoneViewForBone(new Bone(boneKey));
		Vector2 boneSize = GameLayout.ScaledBoneSize(boneScale);
		boneSize = Vector2.Scale(boneSize, new Vector3(1.58f, 1.28f));
		if (isSideways) {
			boneSize = new Vector2(boneSize.y, boneSize.x);
		}
		tipItem.AddHighlight(boneView.CachedTransform, boneSize, offset);
	}
	/// <summary>
	/// The highlight is a square built from the bone's width alone and scaled 1.58 both ways, so
	/// (40, 80) becomes (63.2, 63.2). Callers pass an offset of minus half a bone width in y.
	/// </summary>
	private void AddEndHighlightToTip(ToastTipItem tipItem, string boneKey, float boneScale, Vector2 offset) {
		BoneView boneView = BoneViews.instance.BoneViewForBone(new Bone(boneKey));
		Vector2 boneSize = GameLayout.ScaledBoneSize(boneScale);
		boneSize = new Vector2(boneSize.x, boneSize.x);
		boneSize = Vector2.Scale(boneSize, new Vector3(1.58f, 1.58f));
		
		tipItem.AddHighlight(boneView.CachedTransform, boneSize, offset);
	}
	
	// All Tutorial Steps
	
	private List<TutorialStep> _steps;
	
	/// <summary>
	/// The order of this list is the script, and TutorialMatch.TutorialStep indexes into it. Events
	/// that do not match the current step are ignored, and an interrupted AI play then resumes
	/// normally.
	/// </summary>
	private void InitializeSteps() {
		_steps = new List<TutorialStep>();
		
		_steps.Add(new TutorialStep().TriggerEvent(TutorialStepEvent.PlayerWillPlay).TriggerAction(delegate {
			AnalyticsManager.Instance.TrackEvent(AnalyticsKey.TutorialStep1);
			
			ToastTipItem tipItem = new ToastTipItem("Whoever has the highest double goes first. To play, just drag it to the board!");
			
			AddBoneHighlightToTip(tipItem, "66", GameLayout.BoneViewScale.GoodGuyHand);
			
			ToastTip.Instance.Show(tipItem, ToastTip.DismissMode.Manual);
			
			// Highlights hide during drags until step 1 clears this flag.
			_hideHighlightsOnDrag = true;
		}));
		_steps.Add(new TutorialStep().TriggerEvent(TutorialStepEvent.PlayerDidPlay).TriggerAction(delegate {
			_hideHighlightsOnDrag = false;
			ToastTip.Instance.Dismiss();
		}));
		_steps.Add(new TutorialStep().TriggerEvent(TutorialStepEvent.PlayerWillPlay).TriggerAction(delegate {
			AnalyticsManager.Instance.TrackEvent(AnalyticsKey.TutorialStep2);
			
			ToastTipItem tipItem = new ToastTipItem("Now play a domino that matches one of the ends of the board.");
			AddBoneHighlightToTip(tipItem, "66", GameLayout.BoneViewScale.Board);
			AddEndHighlightToTip(tipItem, "65", GameLayout.BoneViewScale.Board, new Vector2(0, -0.5f * GameLayout.ScaledBoneWidth(GameLayout.BoneViewScale.Board)));
			ToastTip.Instance.Show(tipItem, ToastTip.DismissMode.Manual);
		}));
		_steps.Add(new TutorialStep().TriggerEvent(TutorialStepEvent.PlayerDidPlay).TriggerAction(delegate {
			ToastTip.Instance.Dismiss();
		}));
		
		_steps.Add(new TutorialStep().TriggerEvent(TutorialStepEvent.AIWillPlay).TriggerAction(delegate {
			// AIWillPlay steps must call ContinueAIPlay themselves, because returning true stops
			// AIPlayInterrupted from doing it.
			TutorialGame.forcedPlay = new Play(new Bone("53"), BranchSide.West);
			TutorialGame.ContinueAIPlay();
		}));
		
		_steps.Add(new TutorialStep().TriggerEvent(TutorialStepEvent.PlayerWillPlay).TriggerAction(delegate {
			AnalyticsManager.Instance.TrackEvent(AnalyticsKey.TutorialStep3);
			
			ToastTipItem tipItem = new ToastTipItem("You score by making the ends of the board equal a multiple of five. Try to find a score!");
			AddEndHighlightToTip(tipItem, "53", GameLayout.BoneViewScale.Board, new Vector2(0, -0.5f * GameLayout.ScaledBoneWidth(GameLayout.BoneViewScale.Board)));
			AddEndHighlightToTip(tipItem, "64", GameLayout.BoneViewScale.Board, new Vector2(0, -0.5f * GameLayout.ScaledBoneWidth(GameLayout.BoneViewScale.Board)));
			tipItem.AddHighlight(GameView.boardCount.transform, new Vector2(60f, 50f), new Vector3(0, 0, -25f));
			ToastTip.Instance.Show(tipItem, ToastTip.DismissMode.Manual);
		}));
		_steps.Add(new TutorialStep().TriggerEvent(TutorialStepEvent.PlayerDidPlay).TriggerAction(delegate {
			ToastTip.Instance.Dismiss();
		}));
		
		_steps.Add(new TutorialStep().TriggerEvent(TutorialStepEvent.AIWillPlay).TriggerAction(delegate {
			TutorialGame.forcedPlay = new Play(new Bone("32"), BranchSide.East);
			
			AnalyticsManager.Instance.TrackEvent(AnalyticsKey.TutorialStep4);
			
			ToastTipItem tipItem = new ToastTipItem("Nice! See if you can find a bigger score next time.");
			
			// The AI continues only after this 3-second tip ends.
			ToastTip.Instance.ShowForInterval(tipItem, 3f, delegate {
				TutorialGame.ContinueAIPlay();
			});
		}));
		
		_steps.Add(new TutorialStep().TriggerEvent(TutorialStepEvent.PlayerWillPlay).TriggerAction(delegate {
			AnalyticsManager.Instance.TrackEvent(AnalyticsKey.TutorialStep5);

			ToastTipItem tipItem = new ToastTipItem("When you can't play, draw from the boneyard until you can.");
			ToastTip.Instance.Show(tipItem, ToastTip.DismissMode.Manual);
		}));
		// This step triggers on PlayerWillDraw but advances on PlayerDidDraw. The swap therefore
		// runs before the draw completes, and the tip is dismissed once the draw has finished.
		_steps.Add(new TutorialStep().TriggerEvent(TutorialStepEvent.PlayerWillDraw).IncrementEvent(TutorialStepEvent.PlayerDidDraw).TriggerAction(delegate {
			ForcePlayerDrawnBone("30");
		}).IncrementAction(delegate {
			ToastTip.Instance.Dismiss();
		}));
		
		_steps.Add(new TutorialStep().TriggerEvent(TutorialStepEvent.AIWillPlay).TriggerAction(delegate {
			TutorialGame.ContinueAIPlay();
		}));
		
		_steps.Add(new TutorialStep().TriggerEvent(TutorialStepEvent.PlayerWillPlay).TriggerAction(delegate {
			AnalyticsManager.Instance.TrackEvent(AnalyticsKey.TutorialStep6);

			ToastTipItem tipItem = new ToastTipItem("Doubles are played sideways, adding their full value to the board count.");
			AddBoneHighlightToTip(tipItem, "33", GameLayout.BoneViewScale.Board);
			AddEndHighlightToTip(tipItem, "30", GameLayout.BoneViewScale.Board, new Vector2(0, -0.5f * GameLayout.ScaledBoneWidth(GameLayout.BoneViewScale.Board)));
			tipItem.AddHighlight(GameView.boardCount.transform, new Vector2(60f, 50f));
			
			ToastTip.Instance.ShowForInterval(tipItem, 5f, delegate {
			});
		}));
		
		// Handlers ignore TriggerTutorial's result for draw events, so AIWillDraw steps need not
		// resume the AI.
		_steps.Add(new TutorialStep().TriggerEvent(TutorialStepEvent.AIWillDraw).TriggerAction(delegate {
			ForceAIDrawnBone("62");
		}));
		_steps.Add(new TutorialStep().TriggerEvent(TutorialStepEvent.AIWillPlay).TriggerAction(delegate {
			TutorialGame.forcedPlay = new Play(new Bone("62"), BranchSide.North);
			TutorialGame.ContinueAIPlay();
		}));
		
		_steps.Add(new TutorialStep().TriggerEvent(TutorialStepEvent.PlayerWillPlay).TriggerAction(delegate {
			AnalyticsManager.Instance.TrackEvent(AnalyticsKey.TutorialStep7);

			ToastTipItem tipItem = new ToastTipItem("The first double played each round is the Spinner. You can play off its ends.");
			AddBoneHighlightToTip(tipItem, "66", GameLayout.BoneViewScale.Board);
			
			ToastTip.Instance.ShowForInterval(tipItem, 5f, delegate {
			});
		}));
		
		_steps.Add(new TutorialStep().TriggerEvent(TutorialStepEvent.AIWillDraw).TriggerAction(delegate {
			ForceAIDrawnBone("61");
		}));
		_steps.Add(new TutorialStep().TriggerEvent(TutorialStepEvent.AIWillDraw).TriggerAction(delegate {
			ForceAIDrawnBone("31");
		}));
		
		// The step neither advances nor shows its tip until the player holds exactly one bone.
		// Earlier PlayerWillPlay events pass through.
		_steps.Add(new TutorialStep().TriggerEvent(TutorialStepEvent.PlayerWillPlay).TriggerCondition(() => TutorialGame.GoodGuy.Bones.Count == 1).TriggerAction(delegate {
			AnalyticsManager.Instance.TrackEvent(AnalyticsKey.TutorialStep8);

			ToastTipItem tipItem = new ToastTipItem("Play your last domino to end the round! You'll score the value of their hand rounded to the nearest five.");
			ToastTip.Instance.Show(tipItem, ToastTip.DismissMode.Manual);
		}));
		_steps.Add(new TutorialStep().TriggerEvent(TutorialStepEvent.PlayerDidPlay).TriggerAction(delegate {
			ToastTip.Instance.Dismiss();
		}));
		
		_steps.Add(new TutorialStep().TriggerEvent(TutorialStepEvent.PlayerWillPlay).TriggerAction(delegate {
			AnalyticsManager.Instance.TrackEvent(AnalyticsKey.TutorialStep9);

			ToastTipItem tipItem = new ToastTipItem("You start the next round with any domino you want. Try to find a 10 point score!");
			
			ToastTip.Instance.Show(tipItem, ToastTip.DismissMode.Manual);
		}));
		_steps.Add(new TutorialStep().TriggerEvent(TutorialStepEvent.PlayerDidPlay).TriggerAction(delegate {
			ToastTip.Instance.Dismiss();
		}));
		
		_steps.Add(new TutorialStep().TriggerEvent(TutorialStepEvent.PlayerWillPlay).TriggerAction(delegate {
			AnalyticsManager.Instance.TrackEvent(AnalyticsKey.TutorialStep10);

			ToastTipItem tipItem = new ToastTipItem("First player to 50 wins. Good luck and have fun!");
				
			ToastTip.Instance.ShowForInterval(tipItem, 5f, delegate {
			});
		}));
	}
	
	/// <summary>
	/// One scripted step, built with chained setters that each return the same instance.
	/// </summary>
	private class TutorialStep {
		public TutorialStepEvent triggerEvent = TutorialStepEvent.None;
		
		private TutorialStepEvent _incrementEvent = TutorialStepEvent.None;
		/// <summary>
		/// Falls back to triggerEvent while unset, so most steps advance on the same event that
		/// triggers them.
		/// </summary>
		public TutorialStepEvent incrementEvent {
			get {
				if (_incrementEvent == TutorialStepEvent.None) {
					return triggerEvent;
				}
				return _incrementEvent;
			}
			set {
				_incrementEvent = value;
			}
		}
		
		
		public Func<bool> triggerCondition;
		public Action triggerAction;
		public Action incrementAction;
		
		public TutorialStep() {
			
		}
		
		public TutorialStep TriggerEvent(TutorialStepEvent ev) {
			triggerEvent = ev;
			return this;
		}
		public TutorialStep IncrementEvent(TutorialStepEvent ev) {
			_incrementEvent = ev;
			return this;
		}
		
		public TutorialStep TriggerCondition(Func<bool> func) {
			triggerCondition = func;
			return this;
		}
		
		public TutorialStep TriggerAction(Action action) {
			triggerAction = action;
			return this;
		}
		public TutorialStep IncrementAction(Action action) {
			incrementAction = action;
			return this;
		}
	}
	
	/// <summary>
	/// None is the unset marker used by TutorialStep. None of the handlers above raises it.
	/// </summary>
	private enum TutorialStepEvent {
		PlayerWillPlay,
		PlayerDidPlay,
		PlayerWillDraw,
		PlayerDidDraw,
		AIWillPlay,
		AIWillDraw,
		AIDidDraw,
		None
	}
	
	#endregion
}
