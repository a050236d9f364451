/*
 * Runs one game screen. It holds the current Match, builds and caches one agent per match mode,
 * and ties the view controller's appear and disappear events to the notification subscriptions,
 * save recording and cleanup. Game-model events arrive as notifications: the save, submit, round
 * and game handlers wait 0.1 s and then forward to whichever agent matches the mode at that
 * moment. The three drag handlers share the private drag-state fields, which are only meaningful
 * between a started drag and its stop. Drags end in a draw from the boneyard, a play on a board
 * branch, or a reset posted for the view to undo.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GameController : BehaviourBase
{
    /// <summary>
    /// Set in Awake and cleared in OnDestroy, so it is null before this component wakes and after
    /// it is destroyed.
    /// </summary>
    public static GameController Instance;
    /// <summary>
    /// Raised at the end of AnimationQueueCompleted, after bone dragging has been re-enabled or
    /// disabled for the new turn state.
    /// </summary>
    public event Action AnimationQueueHasCompleted;

    /// <summary>
    /// Assigned from outside and set to null by TearDown. Of the methods here, only LoadSavedGame
    /// checks it for null before use.
    /// </summary>
    [HideInInspector] public Game game;
    [HideInInspector] public GameSaver gameSaver;
    /// <summary>
    /// SaveGame sets this to true. SaveCompleted, CleanupOldMatch and ViewDidAppear set it back to
    /// false. While it is true, new drags are ignored and a bone dropped from the hand is not
    /// reset.
    /// </summary>
    [HideInInspector] public bool isSaving;

    public GameView gameView;
    public GameMenu gameMenuMobile;
    public GameMenu gameMenuWeb;
    public OperationQueue animationQueue;
    public GameViewController gameViewController;

    #region Agents and Listeners
    private GameModelListener _listener;
    private AIGameControllerAgent _aiAgent;
    private CasualMultiplayerGameControllerAgent _casualAgent;
    private BlitzMultiplayerGameControllerAgent _blitzAgent;
    private TutorialGameControllerAgent _tutorialAgent;
    #endregion

    /// <summary>
    /// Chosen again on every read from Global.Platform: the web menu on Web, the mobile menu on
    /// every other platform.
    /// </summary>
    public GameMenu gameMenu
    {
        get
        {
            if (Global.Platform == Platform.Web)
            {
                return this.gameMenuWeb;
            }
            else
            {
                return this.gameMenuMobile;
            }
        }
    }

    private Match _match;
    /// <summary>
    /// Assigning the instance already held does nothing; any other value is stored with no further
    /// effect. The menu gets the match separately, in ViewDidAppear and SwitchToNewMatch.
    /// </summary>
    public Match Match
    {
        get
        {
            return _match;
        }
        set
        {
            if (_match == value)
            {
                return;
            }

            _match = value;
        }
    }

    public bool IsMultiplayer
    {
        get
        {
            return (Match is MultiplayerMatch);
        }
    }

    /// <summary>
    /// The TutorialMatch exclusion means a tutorial match that also passes the AIMatch test counts
    /// only as a tutorial. Like the other Is properties, this is false while Match is null.
    /// </summary>
    public bool IsAI
    {
        get
        {
            return (Match is AIMatch && !(Match is TutorialMatch));
        }
    }

    public bool IsCasual
    {
        get
        {
            return (Match is CasualMultiplayerMatch);
        }
    }

    public bool IsBlitz
    {
        get
        {
            return (Match is BlitzMultiplayerMatch);
        }
    }

    public bool IsTutorial
    {
        get
        {
            return (Match is TutorialMatch);
        }
    }

    /// <summary>
    /// Tests AI, casual, blitz and tutorial in that order. On first use for a mode it creates that
    /// mode's agent, wires it up and caches it. Returns null when Match is null or of any other
    /// type. Cached agents are kept across match changes and TearDown, so a mode's agent is reused
    /// for every later match of that mode. ViewWillDisappear, OnApplicationPause and ExitGame check
    /// for null; the other callers use the result directly.
    /// </summary>
    public IGameControllerAgent Agent {
        get
        {
            if (this.IsAI)
            {
                if (this._aiAgent == null)
                {
                    this._aiAgent = new AIGameControllerAgent();
                    this.SetupAgent(this._aiAgent);
                }
                return this._aiAgent;
            }
            else if (this.IsCasual)
            {
                if (this._casualAgent == null)
                {
                    this._casualAgent = new CasualMultiplayerGameControllerAgent();
                    this.SetupAgent(this._casualAgent);
                }
                return this._casualAgent;
            }
            else if (this.IsBlitz)
            {
                if (this._blitzAgent == null)
                {
                    this._blitzAgent = new BlitzMultiplayerGameControllerAgent();
                    this.SetupAgent(this._blitzAgent);
                }
                return this._blitzAgent;
            }
            else if (this.IsTutorial)
            {
                if (this._tutorialAgent == null)
                {
                    this._tutorialAgent = new TutorialGameControllerAgent();
                    this.SetupAgent(this._tutorialAgent);
                }
                return this._tutorialAgent;
            }
            else
            {
                return null;
            }
        }
    }

    /// <summary>
    /// Gives each new agent its back-reference to this controller and the view it drives; this runs
    /// only once per agent.
    /// </summary>
    private void SetupAgent(IGameControllerAgent agent)
    {
        agent.GameController = this;
        agent.GameView = this.gameView;
    }

    #region Cache
    /// <summary>
    /// Indexed by (int)BranchSide. Refreshed by CacheHeadPositions when a drag starts from the
    /// hand, and read by ClosestMatchingBranchSide during that drag.
    /// </summary>
    private List<Vector3> _cachedHeadPositions;
    #endregion

    #region Drag and Drop state
    private BoneView _boneViewBeingDragged;
    private bool _isDraggedBoneViewFromBoneyard;
    /// <summary>
    /// For a hand bone, at most one of _isDragging and _isPanningPlayersHand is set per drag; once
    /// either is true the distance test in BoneViewIsDragging is not repeated.
    /// </summary>
    private bool _isDragging;
    private bool _isPanningPlayersHand;
    /// <summary>
    /// True while a hand bone sits at or below GameLayout.PlayOrReturnToHandThreshold. A bone
    /// dropped there is never played.
    /// </summary>
    private bool _isInPlayersArea;
    private bool _isInBoneyardArea;
    /// <summary>
    /// Touch position at the start of the drag. Movement thresholds and the tap test in
    /// BoneViewStoppedDrag are measured from it.
    /// </summary>
    private Vector2 _dragStartPosition;
    #endregion

    /// <summary>
    /// Publishes the singleton in Awake, so it is available before any Start runs.
    /// </summary>
    public void Awake()
    {
        GameController.Instance = this;
    }

    // Use this for initialization
    public void Start()
    {
        // The listener shares this controller's animation queue; ViewWillDisappear and TearDown
        // cancel that queue through the listener.
        _listener = new GameModelListener();
        _listener.gameView = gameView;
        gameSaver = new GameSaver();
        _listener.animationQueue = animationQueue;
        gameMenu.gameController = this;

        // Capacity alone leaves Count at zero, and List's indexer throws past Count. The loop
        // therefore adds one zero entry per branch so that CacheHeadPositions can assign by index.
        _cachedHeadPositions = new List<Vector3>(GameData.NumberBranches);

        for (int i = 0; i < GameData.NumberBranches; i++)
        {
            _cachedHeadPositions.Add(Vector3.zero);
        }

        // Both game-over modals share the same Facebook and Twitter share handlers.
        gameView.aiGameOverModal.DidClickFacebookShare += this.FacebookGameResult;
        gameView.aiGameOverModal.DidClickTwitterShare += this.TweetGameResult;
        gameView.casualGameOverModal.DidClickFacebookShare += this.FacebookGameResult;
        gameView.casualGameOverModal.DidClickTwitterShare += this.TweetGameResult;

        // Only the view controller's events are subscribed here. Game notifications wait for
        // ViewDidAppear.
        SubscribeToViewControllerEvents();
    }

    private void SubscribeToViewControllerEvents()
    {
        gameViewController.WillAppear += ViewWillAppear;
        gameViewController.DidAppear += ViewDidAppear;
        gameViewController.WillDisappear += ViewWillDisappear;
        gameViewController.DidDisappear += ViewDidDisappear;
    }

    /// <summary>
    /// Applies the user's colored-pip setting to all bone views, and shows or hides blitz objects
    /// for the current match. The opponent-name listener added here is removed in ViewDidDisappear.
    /// </summary>
    void ViewWillAppear()
    {
        BoneView.ColoredPips = LocalUser.Instance.usesColorPips;
        gameView.UpdateAllPips();

        gameView.ToggleBlitzModeObjects(this.IsBlitz);

        NotificationCenter.Instance.AddListener(OpponentNameUpdated, NotificationType.OpponentNameUpdated);
    }

    /// <summary>
    /// The order matters. Layout and the match are set first. Then this controller and the listener
    /// start observing and recording begins, and only after that is the agent told the game
    /// appeared, so notifications it causes are handled and recorded. Agent is used without a null
    /// check, so Match must already be one of the four modes.
    /// </summary>
    void ViewDidAppear()
    {
        gameView.SetupLayout();

        gameView.ctaViewManager.HideAll(CTAViewManager.NotAnimated, CTAViewManager.DontKeepHidden);

        this.gameMenu.Match = this.Match;

        this.ObserveNotifications(true);
        _listener.ObserveNotifications(true);

        gameSaver.StartRecording();

        this.Agent.GameDidAppear();

        this.UpdateGameViewForMatch();

        this.isSaving = false;
    }

    /// <summary>
    /// Queued animations are cancelled before the agent is told, so none play while the screen
    /// leaves.
    /// </summary>
    void ViewWillDisappear()
    {
        _listener.animationQueue.CancelAll();

        if (this.Agent != null)
        {
            this.Agent.GameWillDisappear();
        }

        RootView.Instance.HideGameMenu();
    }

    /// <summary>
    /// Clears the board immediately, with no animation, before TearDown drops the game and match.
    /// </summary>
    void ViewDidDisappear()
    {
        InGameNetworkActivityIndicator.Instance.Hide();

        LocalUser.Instance.UpdateOnlineStatus(true);

        this.gameView.ClearGameImmediately();
        this.gameView.ctaViewManager.HideAll(CTAViewManager.NotAnimated, CTAViewManager.DontKeepHidden);
        this.TearDown();

        NotificationCenter.Instance.RemoveListener(OpponentNameUpdated, NotificationType.OpponentNameUpdated);
    }

    /// <summary>
    /// TearDown may already have run from ViewDidDisappear; it repeats the same unsubscribe and
    /// purge steps.
    /// </summary>
    public void OnDestroy()
    {
        this.TearDown();
        GameController.Instance = null;
    }

    /// <summary>
    /// Undoes ViewDidAppear: it stops observing, cancels animations, stops and purges recording,
    /// and nulls game and Match. After this, Agent returns null until a new Match is set.
    /// </summary>
    void TearDown()
    {
        gameView.HideGameOverModal();
        _listener.ObserveNotifications(false);
        _listener.animationQueue.CancelAll();
        gameSaver.StopRecording();
        gameSaver.Purge();
        this.ObserveNotifications(false);
        game = null;
        this.Match = null;
    }

    /// <summary>
    /// Forwarded only when a match mode is active.
    /// </summary>
    public void OnApplicationPause(bool paused)
    {
        if (this.Agent != null)
        {
            this.Agent.OnApplicationPause(paused);
        }
    }

    /// <summary>
    /// With no game, nothing happens. With no saved data, the agent is told loading finished
    /// without restoring anything. Otherwise the saved archive is restored over the game at its
    /// current step and all values are recalculated before any replay.
    /// </summary>
    public void LoadSavedGame()
    {
        if (game == null)
        {
            return;
        }

        if (Match.data == null)
        {
            this.Agent.HandleGameLoaded();
            return;
        }

        // The step is captured before the game is reformatted, because replay and animation must
        // start from where this client was, not from the loaded state.
        int oldGameStep = game.Step;
        GameData loadedGameData = gameSaver.UnarchiveSavedGame(Match.data, oldGameStep);
        game.FormatWithGameData(loadedGameData);
        game.CalculateAll();

        // Replay happens only when the save holds events past the old step. This controller stops
        // observing and dragging is disabled meanwhile, so replayed notifications do not trigger
        // SaveGame, SubmitTurn, RoundWon or GameWon a second time. LayoutGame then receives a copy
        // of the final state.
        if (gameSaver.Data.GameEvents.Count > 0 &&
            gameSaver.EventsExistAfterStep(oldGameStep))
        {
            this.ObserveNotifications(false);
            this.SetBoneViewsDraggable(false);

            this.AnimateGameDataLayout(oldGameStep);
            gameSaver.PlayEventsAfterStep(oldGameStep);
            NotificationCenter.Instance.PostNotification(NotificationType.LayoutGame, game.Copy());

            this.ObserveNotifications(true);
        }

        this.Agent.HandleGameLoaded();
    }

    /// <summary>
    /// Posts the board state saved for the given step so it can be shown before events are
    /// replayed. If the saver has none, nothing is posted.
    /// </summary>
    private void AnimateGameDataLayout(int previousStep)
    {
        GameData initialGameData = gameSaver.GetInitialGameData(previousStep);
        if (initialGameData != null)
        {
            NotificationCenter.Instance.PostNotification(NotificationType.AnimateShowBonesOnBoardOperation, initialGameData);
        }
    }

    private void AnimateHideBonesOnBoardForNextGameLayout()
    {
        NotificationCenter.Instance.PostNotification(NotificationType.AnimateHideBonesOnBoardForNextGameOperation, game.Copy());
    }

    /// <summary>
    /// Runs while the old game and match are still set: it hides CTAs, chat, the boneyard and the
    /// game-over modal, and animates the old board away using copies of the old game.
    /// </summary>
    private void CleanupOldMatch()
    {
        gameView.ctaViewManager.HideAll(CTAViewManager.Animated, CTAViewManager.DontKeepHidden);
        RootView.Instance.CloseChat();
        NotificationCenter.Instance.PostNotification(NotificationType.BoneyardShouldHide, null);
        gameView.HideGameOverModal();
        this.AnimateHideBonesOnBoardForNextGameLayout();
        gameView.ClearGame(game.Copy());
        isSaving = false;
    }

    /// <summary>
    /// Runs after the agent has loaded the new match: it passes the match to the menu, drops the
    /// recording of the old one and relays out the view.
    /// </summary>
    private void SwitchToNewMatch()
    {
        this.gameMenu.Match = this.Match;
        gameSaver.Purge();
        this.UpdateGameViewForMatch();
    }

    /// <summary>
    /// Sends the current match back through LoadMatch, so the same cleanup-then-load path runs.
    /// Because Match is set to the same instance, that assignment is a no-op.
    /// </summary>
    public void HardReloadMatch()
    {
        this.LoadMatch(this.Match);
    }

    /// <summary>
    /// Acts only once the casual agent has been created, whatever the current match mode is.
    /// </summary>
    public void ShowCTAView(bool forceRefresh = false)
    {
        if (this._casualAgent != null)
        {
            _casualAgent.GetNextMatch(forceRefresh);
        }
    }

    #region Data save and submit trigger handlers
    /// <summary>
    /// isSaving is set right away, so drags are blocked during the 0.1 s delay. The agent is read
    /// when the delay ends, so it belongs to whatever match is current then. Four notification
    /// types route here.
    /// </summary>
    public void SaveGame(Notification note)
    {
        this.isSaving = true;

        this.DelayedLambda(0.1f, () => {
            this.Agent.SaveGame();
        });
    }

    /// <summary>
    /// Called when a save finishes. The boneyard is hidden only when the local player can play, so
    /// it stays open while they still need to draw.
    /// </summary>
    public void SaveCompleted()
    {
        if (game.PlayerCanPlay(game.GoodGuy))
        {
            NotificationCenter.Instance.PostNotification(NotificationType.BoneyardShouldHide, null);
        }

        this.isSaving = false;
    }

    /// <summary>
    /// The turn and outcome handlers below use the same 0.1 s deferral as SaveGame, and resolve the
    /// agent when they fire.
    /// </summary>
    public void SubmitTurn(Notification note)
    {
        this.DelayedLambda(0.1f, () => {
            this.Agent.SubmitTurn();
        });
    }

    public void RoundWon(Notification note)
    {
        this.DelayedLambda(0.1f, () => {
            this.Agent.RoundWon();
        });
    }

    public void GameWon(Notification note)
    {
        this.DelayedLambda(0.1f, () => {
            this.Agent.GameWon();
        });
    }
    #endregion


    /// <summary>
    /// Cleanup uses the old game and match. The match is then replaced before Agent is read, so the
    /// agent for the new match's mode loads it, and after that the menu and view are updated.
    /// </summary>
    public void LoadMatch(Match newMatch)
    {
        CleanupOldMatch();
        this.Match = newMatch;
        this.Agent.LoadMatch();
        SwitchToNewMatch();
    }

    public void OpponentNameUpdated(Notification note)
    {
        this.SetNames();
    }

    /// <summary>
    /// The view is given the variant, win score and layout before the agent applies its own
    /// mode-specific changes.
    /// </summary>
    public void UpdateGameViewForMatch()
    {
        gameView.MatchVariant = this.Match.Variant;
        gameView.MatchWinScore = this.Match.WinScore;
        gameView.LayoutForGameType(this.Match);
        this.SetNames();

        this.Agent.UpdateGameViewForMatch();
    }

    /// <summary>
    /// The local name comes from LocalUser. The agent sets the opponent's name, which is also why
    /// OpponentNameUpdated can simply call this again.
    /// </summary>
    public void SetNames()
    {
        gameView.SetGoodGuyName(LocalUser.Instance.DisplayName);
        this.Agent.SetNames();
    }

    /// <summary>
    /// Shows a loading indicator while the match data is fetched. Only success continues to
    /// ShowGame, which hides it; a timeout and other failures each close it in their own way.
    /// </summary>
    public void FetchMatchDataAndShowGame(MultiplayerMatch multiplayerMatch)
    {
        Successometer.Instance.Show("Loading...");

        multiplayerMatch.FetchData((response) =>
        {
            if (response.IsSuccess)
            {
                this.ShowGame(multiplayerMatch);
            }
            else if (response.IsTimeout)
            {
                Successometer.Instance.TimeoutAndHide();
            }
            else
            {
                Successometer.Instance.FailAndHide();
            }
        });
    }

    /// <summary>
    /// Match is set before the game view is shown, so appear handlers that run as a result read the
    /// new match.
    /// </summary>
    public void ShowGame(Match match)
    {
        if (Successometer.Instance.isVisible)
        {
            Successometer.Instance.Hide();
        }
        this.Match = match;
        RootView.Instance.ShowGameView();
    }

    /// <summary>
    /// Does nothing when no match mode is active; the other exit paths below call the agent
    /// directly.
    /// </summary>
    public void ExitGame(ViewController viewController = null)
    {
        if (this.Agent == null)
        {
            return;
        }

        this.Agent.ExitGame(viewController);
    }

    public void ResignGame(Action<bool> resigned)
    {
        this.Agent.ResignGame(resigned);
    }

    public void DeleteGame(Action<bool> deleted)
    {
        this.Agent.DeleteGame(deleted);
    }

    /// <summary>
    /// Bones cannot be dragged while animations run.
    /// </summary>
    private void AnimationQueueStarted(Notification note)
    {
        this.SetBoneViewsDraggable(false);
    }

    /// <summary>
    /// When animations finish, bones become draggable only if it is the local player's turn.
    /// </summary>
    private void AnimationQueueCompleted(Notification note)
    {
        this.SetBoneViewsDraggable(this.game.IsGoodGuysTurn);

        if (AnimationQueueHasCompleted != null)
        {
            AnimationQueueHasCompleted();
        }
    }

    /// <summary>
    /// Drag events are switched off for every bone view first. When disabling, the bone currently
    /// held is released and nothing more happens. When enabling, only the local player's hand and
    /// real boneyard bones are switched back on; boneyard space entries are skipped. For example,
    /// with 6 bones in hand and 4 bones plus 2 spaces in the boneyard, 10 views send drag events.
    /// </summary>
    private void SetBoneViewsDraggable(bool draggable)
    {
        foreach (BoneView boneView in BoneViews.instance.Values)
        {
            boneView.IsSendingDragEvents = false;
        }

        if (!draggable)
        {
            if (_boneViewBeingDragged != null)
            {
                _boneViewBeingDragged.Draggable.OnRelease();
            }
            return;
        }

        foreach (Bone bone in game.GoodGuy.Bones)
        {
            BoneView boneView = BoneViews.instance.BoneViewForBone(bone);
            boneView.IsSendingDragEvents = true;
        }

        foreach (Bone bone in game.Boneyard)
        {
            if (bone.IsABoneyardSpace)
            {
                continue;
            }

            BoneView boneView = BoneViews.instance.BoneViewForBone(bone);
            boneView.IsSendingDragEvents = true;
        }
    }

    public void FacebookGameResult()
    {
        SocialSharing.ShareGameResultOnFacebook(this.Match, this.game);
    }

    public void TweetGameResult()
    {
        SocialSharing.ShareGameResultOnTwitter(this.Match, this.game);
    }


    // Drag and Drop
    #region Listeners
    private void BoneViewStartedDrag(Notification note)
    {
        // Drags are ignored once the game is over or while a save is pending.
        if (game.IsOver)
        {
            return;
        }

        if (this.isSaving)
        {
            return;
        }

        // The per-move handler is removed before it is added, so a start that arrives without a
        // stop does not stack a second registration. BoneViewStoppedDrag removes it.
        NotificationCenter.Instance.RemoveListener(BoneViewIsDragging, NotificationType.DraggableObjectIsDragging);
        NotificationCenter.Instance.AddListener(BoneViewIsDragging, NotificationType.DraggableObjectIsDragging);

        Draggable draggable = note.userInfo as Draggable;
        if (draggable == null)
            return;

        BoneView boneView = draggable.CachedGameObject.GetComponent<BoneView>();

        if (boneView == null)
            return;

        // Every drag starts as undecided and inside the player's area. The bone stays
        // non-draggable until BoneViewIsDragging sees enough movement.
        _boneViewBeingDragged = boneView;
        _dragStartPosition = draggable.TouchPosition;
        _isDragging = false;
        _isPanningPlayersHand = false;
        _isInPlayersArea = true;

        boneView.IsDraggable = false;

        // A boneyard bone tells the agent a draw may follow. A hand bone snapshots the board head
        // positions used to find a target during this drag.
        Bone bone = game.Bones[_boneViewBeingDragged.Key];
        if (game.Boneyard.Contains(bone))
        {
            _isDraggedBoneViewFromBoneyard = true;
            this.Agent.PlayerWillDraw(bone);
        }
        else
        {
            _isDraggedBoneViewFromBoneyard = false;
            this.CacheHeadPositions();
        }
    }

    /// <summary>
    /// Moves from any bone other than the one recorded at drag start are ignored.
    /// </summary>
    private void BoneViewIsDragging(Notification note)
    {
        Draggable draggable = note.userInfo as Draggable;
        if (draggable == null)
            return;

        BoneView boneView = draggable.CachedGameObject.GetComponent<BoneView>();

        if (boneView == null)
            return;

        if (boneView != _boneViewBeingDragged)
            return;

        bool didStartDragging = false;

        // For boneyard bones, this tracks whether the bone's local position is still over the
        // boneyard rect, which decides tap versus drop on release. The drag is lifted once the
        // touch moves more than 2 units; for example, a move of (1.5, 1.5) has magnitude about
        // 2.12 and lifts it.
        if (_isDraggedBoneViewFromBoneyard)
        {
            Vector2 previewparentUIItemCenterPosition = new Vector2(boneView.Draggable.TransformToDrag.localPosition.x, boneView.Draggable.TransformToDrag.localPosition.y);
            if (GameLayout.BoneyardRect.Contains(previewparentUIItemCenterPosition))
            {
                _isInBoneyardArea = true;
            }
            else
            {
                _isInBoneyardArea = false;
            }

            if (!_isDragging)
            {
                Vector2 touchPosition = draggable.TouchPosition;
                Vector2 dragVector = touchPosition - _dragStartPosition;
                float dragDistance = dragVector.magnitude;

                if (dragDistance > 2.0f)
                {
                    boneView.UIItem.RemoveParent();
                    boneView.IsDraggable = true;
                    boneView.Shadow = BoneView.ShadowMode.AboveBoard;
                    didStartDragging = true;
                    _isDragging = true;
                }
            }
        }
        else
        {
            // Above the play threshold, the closest matching branch is highlighted and the bone
            // counts as out of the hand. Below it, any glow is cleared.
            if (boneView.Draggable.TransformToDrag.localPosition.y > GameLayout.PlayOrReturnToHandThreshold)
            {
                BranchSide matchingBranchSide = ClosestMatchingBranchSide(_boneViewBeingDragged);
                gameView.SetPlayIndicatorGlow(matchingBranchSide, game.Board);
                _isInPlayersArea = false;
            }
            else
            {
                gameView.SetPlayIndicatorGlow(BranchSide.None, null);
                _isInPlayersArea = true;
            }

            // For hand bones, the choice is made once, after more than 10 units of movement. A
            // mostly vertical move, where |y| > |x|/2, lifts the bone; anything else pans the
            // hand. For example, (6, 9) has magnitude about 10.8 and 9 > 3, so it lifts. (12, 5)
            // has magnitude 13 but 5 is not greater than 6, so it pans. A pending save always
            // pans.
            if (!_isDragging && !_isPanningPlayersHand)
            {
                Vector2 touchPosition = draggable.TouchPosition;
                Vector2 dragVector = touchPosition - _dragStartPosition;
                float dragDistance = dragVector.magnitude;

                if (dragDistance > 10.0f)
                {
                    if (!this.isSaving && Mathf.Abs(dragVector.y) > Mathf.Abs(dragVector.x / 2))
                    {
                        boneView.UIItem.RemoveParent();
                        boneView.IsDraggable = true;
                        boneView.Shadow = BoneView.ShadowMode.AboveBoard;
                        didStartDragging = true;
                        _isDragging = true;
                    }
                    else
                    {
                        boneView.UIItem.UpdateParent();
                        boneView.IsDraggable = false;
                        _isPanningPlayersHand = true;
                    }
                }
            }
        }

        // Shared by both paths when a lift begins: the hand stops scrolling, a sound plays, and
        // the bone is scaled up and raised above the others.
        if (didStartDragging)
        {
            gameView.playerHand.enabled = false;
            AudioManager.Instance.PlaySound(AudioManager.Sound.BoneUp);
            boneView.Scale = GameLayout.BoneViewScale.Selected;
            boneView.Depth = BoneView.DepthOrder.SelectedBone;
        }
    }

    /// <summary>
    /// The hand is re-enabled and the per-move handler removed before any early return, so even a
    /// stop for an unknown object restores them.
    /// </summary>
    private void BoneViewStoppedDrag(Notification note)
    {
        gameView.playerHand.enabled = true;

        NotificationCenter.Instance.RemoveListener(BoneViewIsDragging, NotificationType.DraggableObjectIsDragging);

        if (_boneViewBeingDragged == null)
            return;

        Draggable draggable = note.userInfo as Draggable;
        if (draggable == null)
            return;

        BoneView boneView = draggable.CachedGameObject.GetComponent<BoneView>();

        if (boneView == null)
            return;

        if (boneView != _boneViewBeingDragged)
            return;

        Bone bone = game.Bones[_boneViewBeingDragged.Key];

        // If the agent disallows play, the boneyard bone is reset. Dropped back over the boneyard,
        // a move under 3 units counts as a tap and draws, while a longer move returns it. Dropped
        // anywhere else, it draws.
        if (_isDraggedBoneViewFromBoneyard)
        {
            if (!this.Agent.ShouldAllowPlay())
            {
                NotificationCenter.Instance.PostNotification(NotificationType.GoodGuyDroppedBoneInBoneyard, game.Copy());
            }
            else if (_isInBoneyardArea)
            {
                var distanceFromDrag = Vector2.Distance(draggable.TouchPosition, _dragStartPosition);
                if (distanceFromDrag < 3.0f)
                {
                    DrawBone(bone, boneView);
                }
                else {
                    NotificationCenter.Instance.PostNotification(NotificationType.GoodGuyDroppedBoneInBoneyard, game.Copy());
                }
            }
            else
            {
                DrawBone(bone, boneView);
            }
        } else {
            // A hand bone resets unless the user was panning, a save is pending, or a play was
            // made. A play needs the agent's permission, the local player's turn, a drop outside
            // the player's area and a matching branch.
            bool shouldTriggerReset = true;

            BranchSide matchingBranchSide = ClosestMatchingBranchSide(_boneViewBeingDragged);
            if (_isPanningPlayersHand || isSaving)
            {
                shouldTriggerReset = false;
            }
            else if (this.Agent.ShouldAllowPlay())
            {
                if (matchingBranchSide != BranchSide.None && game.IsGoodGuysTurn)
                {
                    if (!_isInPlayersArea)
                    {
                        game.PlayOnBranchSide(bone, matchingBranchSide);
                        this.gameView.playerHand.LayoutAnimated();
                        shouldTriggerReset = false;
                    }
                }
                else if (game.Board.Spinner.IsEmptySpinner && game.IsGoodGuysTurn)
                {
                    Bone highestBone = game.HighestBoneForPlayer(game.GoodGuy);
                    if (!game.MustPlayHighestBoneThisTurn || bone == highestBone)
                    {
                        if (!_isInPlayersArea)
                        {
                            this.gameView.StopArrowAnimation();
                            game.PlayOnBranchSide(bone, BranchSide.Spinner);
                            this.gameView.playerHand.LayoutAnimated();
                            shouldTriggerReset = false;
                        }
                    } else if (!highestBone.IsEmptySpinner) {
                        this.gameView.ShowFirstPlayIndicatorAtIndex(highestBone);
                    }
                }
            }

            // The glow from BoneViewIsDragging is cleared after every hand drop, whether or not a
            // play was made.
            gameView.SetPlayIndicatorGlow(BranchSide.None, null);

            if (shouldTriggerReset)
            {
                NotificationCenter.Instance.PostNotification(NotificationType.GoodGuyDroppedBone, game.Copy());
            }
        }

        // Clearing the tracked bone makes later stop notifications return early until a new drag
        // starts.
        boneView.IsDraggable = false;
        _boneViewBeingDragged = null;
    }
    #endregion

    /// <summary>
    /// Multiplayer draws tween the bone over 0.4 s to the board's horizontal center, 60 units above
    /// its lower edge, and scale it up; drag events are turned off when the tween ends. The game
    /// model is updated immediately in both branches, without waiting for the tween. Only the last
    /// argument differs between the two calls.
    /// </summary>
    private void DrawBone(Bone bone, BoneView boneView)
    {
        if (IsMultiplayer)
        {
            boneView.Depth = BoneView.DepthOrder.SelectedBone;

            Vector3 finalPosition = new Vector3(GameLayout.BoardRect.center.x, GameLayout.BoardRect.yMin + 60.0f, boneView.CachedTransform.position.z);
            Go.to(boneView.CachedTransform, 0.4f, new GoTweenConfig().position(finalPosition, false).setEaseType(GoEaseType.CubicInOut).onComplete((t) =>
            {
                boneView.IsSendingDragEvents = false;
                boneView.Depth = BoneView.DepthOrder.SelectedBone;
            }));
            Go.to(boneView, 0.4f, new GoTweenConfig().floatProp("Scale", GameLayout.BoneViewScale.Selected, false).setEaseType(GoEaseType.CubicInOut));

            game.PlayerDrawBoneFromBoneyard(game.GoodGuy, bone, false);
        } else {
            game.PlayerDrawBoneFromBoneyard(game.GoodGuy, bone, true);
        }
    }

    /**
     * Figures out if the user's dragged BoneView is close to any of the board's bone heads that it'll match
     * and returns its ID. Otherwise, returns None
    **/
    private BranchSide ClosestMatchingBranchSide(BoneView boneView)
    {
        Vector3 pos = boneView.CachedTransform.position;
        Bone bone = game.Bones[boneView.Key];

        if (GameLayout.BoardRect.Contains(pos))
        {
            // Positions outside the board rect return None. The search starts at the board's
            // larger dimension, so a head at that distance or farther is never picked. For
            // example, on an 800 by 600 board with matching heads 250 and 400 away, the head at
            // 250 wins. Distances use positions cached at drag start, not the heads' current
            // positions.
            float gameBoardWidthOrHeight = GameLayout.BoardRect.width > GameLayout.BoardRect.height ? GameLayout.BoardRect.width : GameLayout.BoardRect.height;

            float bestDistance = gameBoardWidthOrHeight;
            BranchSide closestBranchSide = BranchSide.None;

            game.Board.ForEachBranch((Branch branch, BranchSide branchSide) =>
            {
                Head head = game.Board.HeadAtBranchSide(branchSide);

                if (head != null)
                {
                    var matches = bone.MatchesHead(head);
                    if (matches)
                    {
                        var distance = Vector3.Distance(pos, _cachedHeadPositions[(int)branchSide]);
                        if (distance < bestDistance)
                        {
                            bestDistance = distance;
                            closestBranchSide = branchSide;
                        }
                    }
                }
            });

            if (bestDistance < gameBoardWidthOrHeight)
            {
                return closestBranchSide;
            }
        }

        return BranchSide.None;
    }


    // Cache BoneView positions
    private void CacheHeadPositions()
    {
        game.Board.ForEachBranchSide((BranchSide branchSide) =>
        {
            Head head = game.Board.HeadAtBranchSide(branchSide);
            if (head != null)
            {
                Bone cacheHead = head.Bone;
                BoneView cachedBoneView = BoneViews.instance.BoneViewForBone(cacheHead);
                Vector3 boneViewPosition = cachedBoneView.CachedTransform.position;
                _cachedHeadPositions[(int)branchSide] = boneViewPosition;
            } else {
                _cachedHeadPositions[(int) branchSide] = Vector3.zero;
            }
        });
    }

    /// <summary>
    /// The add and remove lists must stay in step, because TearDown and LoadSavedGame rely on the
    /// false path to silence every handler the true path registered. SaveGame and RoundWon each
    /// listen for four notification types.
    /// </summary>
    private void ObserveNotifications(bool observe)
    {
        if (observe)
        {
            NotificationCenter.Instance.AddListener(AnimationQueueStarted, NotificationType.OperationQueueStarted);
            NotificationCenter.Instance.AddListener(AnimationQueueCompleted, NotificationType.OperationQueueCompleted);
            NotificationCenter.Instance.AddListener(BoneViewStartedDrag, NotificationType.DraggableObjectStartedDrag);
            NotificationCenter.Instance.AddListener(BoneViewStoppedDrag, NotificationType.DraggableObjectStoppedDrag);
            NotificationCenter.Instance.AddListener(SubmitTurn, NotificationType.NewTurn);
            NotificationCenter.Instance.AddListener(GameWon, NotificationType.GameOver);
            NotificationCenter.Instance.AddListener(SaveGame, NotificationType.GoodGuyDrewFromBoneyard);
            NotificationCenter.Instance.AddListener(SaveGame, NotificationType.GoodGuyDrewFromBoneyardDontFlip);
            NotificationCenter.Instance.AddListener(SaveGame, NotificationType.HandDealt);
            NotificationCenter.Instance.AddListener(SaveGame, NotificationType.PlayAgain);
            NotificationCenter.Instance.AddListener(RoundWon, NotificationType.GoodGuyWonRound);
            NotificationCenter.Instance.AddListener(RoundWon, NotificationType.BadGuyWonRound);
            NotificationCenter.Instance.AddListener(RoundWon, NotificationType.LockedAndGoodGuyScored);
            NotificationCenter.Instance.AddListener(RoundWon, NotificationType.LockedAndBadGuyScored);
        }
        else
        {
            NotificationCenter.Instance.RemoveListener(AnimationQueueStarted, NotificationType.OperationQueueStarted);
            NotificationCenter.Instance.RemoveListener(AnimationQueueCompleted, NotificationType.OperationQueueCompleted);
            NotificationCenter.Instance.RemoveListener(BoneViewStartedDrag, NotificationType.DraggableObjectStartedDrag);
            NotificationCenter.Instance.RemoveListener(BoneViewStoppedDrag, NotificationType.DraggableObjectStoppedDrag);
            NotificationCenter.Instance.RemoveListener(SubmitTurn, NotificationType.NewTurn);
            NotificationCenter.Instance.RemoveListener(GameWon, NotificationType.GameOver);
            NotificationCenter.Instance.RemoveListener(SaveGame, NotificationType.GoodGuyDrewFromBoneyard);
            NotificationCenter.Instance.RemoveListener(SaveGame, NotificationType.GoodGuyDrewFromBoneyardDontFlip);
            NotificationCenter.Instance.RemoveListener(SaveGame, NotificationType.HandDealt);
            NotificationCenter.Instance.RemoveListener(SaveGame, NotificationType.PlayAgain);
            NotificationCenter.Instance.RemoveListener(RoundWon, NotificationType.GoodGuyWonRound);
            NotificationCenter.Instance.RemoveListener(RoundWon, NotificationType.BadGuyWonRound);
            NotificationCenter.Instance.RemoveListener(RoundWon, NotificationType.LockedAndGoodGuyScored);
            NotificationCenter.Instance.RemoveListener(RoundWon, NotificationType.LockedAndBadGuyScored);
        }
    }
}
