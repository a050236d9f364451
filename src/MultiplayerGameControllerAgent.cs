/*
 * Abstract base for the agent that drives an online, turn-based match for a GameController. When
 * the game view appears it builds a MultiplayerGame from the current match. It then saves mid-turn
 * state, submits finished turns and ends the match through the match's network calls. Two timers
 * run alongside: one polls the opponent's online status, and each status change restarts the
 * other, which polls the match's last-update date at a rate picked from that status and reloads
 * match data when the date moves forward. A flag shared by polling and reloading holds off a
 * second reload until the current fetch returns. Subclasses supply saved-game loading, resigning
 * and handling of non-active matches.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Debug = UnityEngine.Debug;

public abstract class MultiplayerGameControllerAgent : IGameControllerAgent
{
    protected MultiplayerMatch _rematchingMatch;
    
    /// <summary>
    /// StartPollingForUpdate treats any value of 10000 or more as unset and replaces it with the
    /// remote config's passive frequency, so this starting value makes the first update timer use
    /// remote config.
    /// </summary>
    protected float _pollingFrequency = 10000f;
    /// <summary>
    /// Raised when a poll finds a new opponent status, and also when polling stops without
    /// keepActive, after the status has been reset to Offline.
    /// </summary>
    public Action OnlineStatusChanged;
    protected RemoteConfigService _remoteConfigService = RemoteConfigService.Instance;
    private Timer _pollingTimer;
    private Timer _pollingStatusTimer;
    /// <summary>
    /// Last opponent status seen by the status poll; ShouldPollForUpdate refuses update polling
    /// while it is Offline, so update polling waits until the status poll reports something else.
    /// </summary>
    private User.OnlineStatus _opponentOnlineStatus;
    /// <summary>
    /// Set when PollForUpdate starts a reload and cleared in the ReloadMatchData callback on
    /// success or failure, so poll responses arriving during a fetch cannot start a second reload.
    /// </summary>
    private bool _lockTillReloadCompletes;
    
    // expose
    public GameController GameController { get; set; }
    public GameView GameView { get; set; }

    /// <summary>
    /// The as-cast yields null when the controller's match is missing or not a MultiplayerMatch;
    /// the network callbacks below test for null to tell that the game has been left.
    /// </summary>
    public MultiplayerMatch MultiplayerMatch { get { return GameController.Match as MultiplayerMatch; } }
    public MultiplayerGame MultiplayerGame { get { return GameController.game as MultiplayerGame; } }

    #region Screen navigation | GameDidAppear, GameWillDisappear / ExitGame, ResignGame

    /// <summary>
    /// Pausing passes keepActive, so the last opponent status survives and no change event fires;
    /// resuming polls for an update at once before restarting timers, so changes made during the
    /// pause show up without waiting a full interval.
    /// </summary>
    public virtual void OnApplicationPause(bool paused)
    {
        if (paused)
        {
            StopPolling(true);
        }
        else
        {
            PollForUpdate();
            StartPolling();
        }
    }

    public void UpdateGameViewForMatch()
    {
        GameView.SetChatBadgeCount(MultiplayerMatch.numberUnreadChats);
        // HandleMuteMatch ignores its notification argument, so null is enough here to refresh the
        // mute state.
        HandleMuteMatch(null);
    }

    public virtual void GameDidAppear()
    {
        // A fresh game object is built every time the view appears; a match without saved data
        // starts a new game, otherwise the subclass loads it.
        GameController.game = new MultiplayerGame(MultiplayerMatch);
        if (MultiplayerMatch.data == null)
        {
            MultiplayerGame.NewGame();
        }
        else
        {
            LoadSavedGame();
        }
        // Each listener added here has a matching RemoveListener in GameWillDisappear using the
        // same handler and type; changing one side without the other leaves a stale handler.
        NotificationCenter.Instance.AddListener(HandleMuteMatch, NotificationType.GameMuted);
        NotificationCenter.Instance.AddListener(HandleMuteMatch, NotificationType.GameUnMuted);
        NotificationCenter.Instance.AddListener(ExitGameFromInvite, NotificationType.InviteReceivedInGame);
        StartPolling();
    }

    public virtual void GameWillDisappear()
    {
        NotificationCenter.Instance.RemoveListener(HandleMuteMatch, NotificationType.GameMuted);
        NotificationCenter.Instance.RemoveListener(HandleMuteMatch, NotificationType.GameUnMuted);
        NotificationCenter.Instance.RemoveListener(ExitGameFromInvite, NotificationType.InviteReceivedInGame);
        StopPolling();
    }

    public virtual void HandleGameLoaded()
    {
        // Active matches resume play and polling; every other status goes to the subclass hook.
        if (MultiplayerMatch.IsActiveStatus(MultiplayerMatch.status))
        {
            HandleActiveMatch();
        }
        else
        {
            HandleNonActiveMatch();
        }
    }

    private void HandleActiveMatch()
    {
        GameController.game.ShowBoneyardIfNecessary();
        UpdateGameViewForMatch();
        // StartPollingForOnlineStatus reuses an existing status timer and starts it again, so
        // calling this after GameDidAppear creates no second status timer.
        StartPolling();
    }

    protected virtual void HandleNonActiveMatch()
    {
        //IMPLEMENT IN SUBCLASSES
    }

    public virtual void LoadSavedGame()
    {
        //IMPLEMENT IN SUBCLASSES
    }

    public virtual void ExitGame(ViewController viewController = null)
    {
        RootView.Instance.ExitGameView(viewController);
    }

    public virtual void ResignGame(Action<bool> resigned)
    {
        //IMPLEMENT IN SUBCLASSES
    }

    public void DeleteGame(Action<bool> deleted)
    {
        // Active matches cannot be deleted, so the callback gets false at once and no alert is
        // shown.
        if (MultiplayerMatch.IsActiveStatus(MultiplayerMatch.status))
        {
            deleted(false);
            return;
        }
        Alert.Instance.Show("Delete?", "Are you sure you want to delete this game?", "Cancel", "Delete", (int buttonIndex) =>
        {
            // Index 1 is the second button, "Delete"; "Cancel" or any other index reports false.
            if (buttonIndex == 1)
            {
                DeleteAndExitGame(deleted);
            }
            else
            {
                deleted(false);
            }
        }, false);
    }

    private void DeleteAndExitGame(Action<bool> deleted)
    {
        if (MultiplayerMatch != null)
        {
            // The hide response is ignored: the view exits and the callback reports true without
            // waiting for the server.
            LocalUser.Instance.HideCompletedMultiplayerMatch(MultiplayerMatch, (ModelResponse response) => { });
            ExitGame();
            deleted(true);
        }
        else
        {
            deleted(false);
        }
    }

    #endregion

    #region Save & Synchronize Data | SaveGame, SubmitTurn

    public void SaveGame()
    {
        // Posting happens only while MultiplayerGame.IsGoodGuysTurn is true; otherwise the save
        // completes locally at once.
        if (MultiplayerGame.IsGoodGuysTurn)
        {
            Dictionary<string, object> matchData = GameController.gameSaver.ArchiveSavedGame();
            // Empty or null archive data is only logged and is still posted.
            if (matchData == null || matchData.Count == 0)
            {
                Debug.LogWarning("MultiplayerGameControllerAgent.SubmitTurn: matchData is null or empty. matchData: " + (matchData == null ? "null" : matchData.Count.ToString()) + "  game: " + (MultiplayerGame == null ? "null" : MultiplayerGame.ToString()));
            }
            MultiplayerMatch.data = matchData;
            MultiplayerMatch.step = MultiplayerGame.Step;
            
            InGameNetworkActivityIndicator.Instance.Show();
            AnalyticsManager.Instance.TrackEvent(AnalyticsKey.CheatDebugging, AnalyticsKey.CheatDebuggingEvent, "save-game");
            MultiplayerMatch.PostData((ModelResponse response) =>
            {
                if (response.IsSuccess)
                {
                    AnalyticsManager.Instance.TrackEvent(AnalyticsKey.CheatDebugging, AnalyticsKey.CheatDebuggingEvent, "save-game-success");
                    NotificationCenter.Instance.PostNotification(NotificationType.GoodGuyDrewFromBoneyardAndAPIApproved, GameController.game.Copy());
                    // SaveCompleted runs only after a successful post; on failure the network
                    // alert decides what happens next, and the indicator is hidden either way.
                    GameController.SaveCompleted();
                }
                else
                {
                    AnalyticsManager.Instance.TrackEvent(AnalyticsKey.CheatDebugging, AnalyticsKey.CheatDebuggingEvent, "save-game-fail");
                    HandleBadNetworkStatus(response);
                }
                InGameNetworkActivityIndicator.Instance.Hide();
            });
        }
        else
        {
            GameController.SaveCompleted();
        }
    }

    public virtual void SubmitTurn()
    {
        // Submission goes ahead only once the game no longer reports IsGoodGuysTurn, so a mid-turn
        // call does nothing.
        if (MultiplayerGame.IsGoodGuysTurn)
        {
            return;
        }
        int goodGuyScore = MultiplayerGame.GoodGuy.Score;
        int badGuyScore = MultiplayerGame.BadGuy.Score;
		
        // Turn flag, both scores and the step are written onto the match before the archive is
        // taken, so the posted match and its data agree.
        MultiplayerMatch.isLocalParticipantsTurn = false;
        MultiplayerMatch.localParticipant.score = goodGuyScore;
        MultiplayerMatch.opponentParticipant.score = badGuyScore;
        MultiplayerMatch.step = MultiplayerGame.Step;
        Dictionary<string, object> matchData = GameController.gameSaver.ArchiveSavedGame();
        if (matchData == null || matchData.Count == 0)
            {
                Debug.LogWarning("MultiplayerGameControllerAgent.SubmitTurn: matchData is null or empty. matchData: " + (matchData == null ? "null" : matchData.Count.ToString()) + "  game: " + (MultiplayerGame == null ? "null" : MultiplayerGame.ToString()));
            }
        MultiplayerMatch.data = matchData;
        InGameNetworkActivityIndicator.Instance.Show();
        MultiplayerMatch.PostCompletedTurn((ModelResponse response) =>
        { 
            //We've left our game!  Ignore
            if (MultiplayerMatch == null)
            {
                return;
            }

            if (response.IsSuccess)
            { 
                // On success the subclass hook restarts polling for the opponent's move.
                HandleCompletedTurn();
            }
            else
            {
                HandleBadNetworkStatus(response);
            }
            InGameNetworkActivityIndicator.Instance.Hide();
        });
    }

    protected virtual void HandleCompletedTurn()
    {
        // isLocalParticipantsTurn was cleared before posting, so ShouldPollForUpdate can now pass
        // once the opponent's status is not Offline.
        StartPolling();
		//Remove match from my turn list
        if(LocalUser.Instance.MyTurnMultiplayerMatches != null)
            LocalUser.Instance.MyTurnMultiplayerMatches.Remove(MultiplayerMatch);
        AnalyticsManager.Instance.TrackMatchEvent(AnalyticsKey.MatchMove, MultiplayerMatch, null);
    }

    protected void ReloadMatchData()
    {
        MultiplayerMatch.FetchData(response =>
        {
            // The lock is cleared before the null check so a reload that ends after the game was
            // left still frees future polls.
            _lockTillReloadCompletes = false;
            if (MultiplayerMatch == null)
            { 
                return;
            }
            if (response.IsSuccess)
            { 
                // No timer is restarted here; PollForUpdate stopped the update timer before
                // calling this.
                LoadSavedGame();
            }
            else
            { 
                HandleBadNetworkStatus(response);
            }
        });
    }

    #endregion

    #region Game Events | RoundWon & GameWon

    public void RoundWon()
    {
    }

    public virtual void GameWon()
    {
        int goodScore = MultiplayerGame.GoodGuy.Score;
        int badScore = MultiplayerGame.BadGuy.Score;
        
        bool localWon = false;
        // Equal scores fall to the else branch: with 100 to 100 the local player is marked Lost
        // and the opponent Won.
        if (goodScore > badScore)
        {
            localWon = true;
            MultiplayerMatch.localParticipant.outcome = Participant.Outcome.Won;
            MultiplayerMatch.opponentParticipant.outcome = Participant.Outcome.Lost;
        }
        else
        {
            MultiplayerMatch.localParticipant.outcome = Participant.Outcome.Lost;
            MultiplayerMatch.opponentParticipant.outcome = Participant.Outcome.Won;
        }
        MultiplayerMatch.localParticipant.score = goodScore;
        MultiplayerMatch.opponentParticipant.score = badScore;
        
        MultiplayerMatch.status = MultiplayerMatch.Status.Ended;
        MultiplayerMatch.step = MultiplayerGame.Step;
        // Status, step and data are set before End so the ending request carries the final state.
        MultiplayerMatch.data = GameController.gameSaver.ArchiveSavedGame();
		
        InGameNetworkActivityIndicator.Instance.Show();
        MultiplayerMatch.End((ModelResponse response) =>
        {
            //We've left our game!  Ignore
            if (MultiplayerMatch == null)
            {
                return;
            }
            if (!response.IsSuccess)
            { 
                HandleBadNetworkStatus(response);
            }
            InGameNetworkActivityIndicator.Instance.Hide();
        });
        // The win or loss event is tracked as soon as the request is sent, not in its callback, so
        // it is recorded even if End fails.
        AnalyticsManager.Instance.TrackMatchEvent(AnalyticsKey.MatchComplete, MultiplayerMatch, localWon ? AnalyticsKey.MatchDetailWin : AnalyticsKey.MatchDetailLoss);
    }

    #endregion

    #region Bone States | PlayerWillDraw

    public void PlayerWillDraw(Bone bone)
    {
	}
    #endregion

    #region Update the game | LoadMatch

    public void LoadMatch()
    {
        // Polling stops before the game is rebuilt so no poll runs against the old game object.
        StopPolling();
        GameController.game = new MultiplayerGame(MultiplayerMatch);
        // After a 1.5 second delay the match data is reloaded, unless the match has gone by then.
        AutoInstantiatingSingleton<CoroutineProxy>.Instance.DelayedLambda(1.5f, () =>
        { 
            if(MultiplayerMatch==null)
            {
                return;
            }
            ReloadMatchData();
        });
    }

    #endregion

    #region Match Reloading: StartPolling, StopPolling, PollForUpdate

    protected virtual void StartPolling()
    {
        StartPollingForOnlineStatus();
        // Update polling starts only if ShouldPollForUpdate passes; after a full stop the opponent
        // status is Offline, so the update timer then waits for the status poll to report a
        // change.
        StartPollingForUpdate(false);
    }

    protected void StopPolling(bool keepActive = false)
    {
        StopPollingForOnlineStatus(keepActive);
        StopPollingForUpdate();
    }

    protected void StartPollingForOnlineStatus()
    {
        // The timer is created only when none exists, taking OnlinePollingFrequency at creation,
        // so a changed config value applies only after StopPollingForOnlineStatus clears it.
        if (_pollingStatusTimer == null)
        {
            _pollingStatusTimer = new Timer(RemoteConfigService.Instance.Config.OnlinePollingFrequency, true, () =>
            {
                if (MultiplayerMatch == null)
                {
                    return;
                }
                PollForOnlineStatus();
            });
        }
        _pollingStatusTimer.Start();
    }

    private void StopPollingForOnlineStatus(bool keepActive = false)
    {
        // Without keepActive the opponent is treated as Offline and listeners are told, which also
        // blocks update polling until a new status arrives.
        if (!keepActive)
        {
            _opponentOnlineStatus = User.OnlineStatus.Offline;
            if (OnlineStatusChanged != null)
            {
                OnlineStatusChanged();
            }
        }
        if (_pollingStatusTimer != null)
        {
            _pollingStatusTimer.Stop();
        }
        // Dropping the reference means the next start builds a new timer.
        _pollingStatusTimer = null;
    }

    private void PollForOnlineStatus()
    {
        if (!Melvenex.Assert.IsNotNull(MultiplayerMatch, "Polling: PollForOnlineStatus: Match==null"))
        {
            return;
        }
        if (!Melvenex.Assert.IsNotNull(MultiplayerMatch.Opponent, "Polling: PollForOnlineStatus: Match.Opponent==null"))
        {
            return;
        }
        MultiplayerMatch.Opponent.FetchOnlineStatus(response =>
        {
            //Ensure self still exists
            if (MultiplayerMatch == null)
            {
                return;//dead match
            }

            // An unchanged status leaves the running update timer alone.
            if (MultiplayerMatch.Opponent.onlineStatus == _opponentOnlineStatus)
            {
                return;//no update, no worry
            }

                _opponentOnlineStatus = MultiplayerMatch.Opponent.onlineStatus;
            if (OnlineStatusChanged != null)
            {
                OnlineStatusChanged();
            }
            // The update timer keeps the frequency it was built with, so it is stopped and cleared
            // and then rebuilt with the frequency the new status selects.
            StopPollingForUpdate();
            StartPollingFromOpponentOnlineStatusUpdate();
        });
    }

    protected virtual void StartPollingFromOpponentOnlineStatusUpdate()
    {
        if (MultiplayerMatch == null)   //Ensure self still exists
        {
            return;
        }
        if (MultiplayerMatch.Opponent == null)
        {
            return;
        }

        // Offline sets the passive rate without starting a timer. InApp and unlisted statuses poll
        // passively. InCasualGame polls at the live rate only when the opponent's
        // onlineStatusMatchID equals this match's uuid, and passively when the opponent is in some
        // other match.
        switch (MultiplayerMatch.Opponent.onlineStatus)
        {
            case User.OnlineStatus.Offline:
                _pollingFrequency = RemoteConfigService.Instance.Config.PassivePollingFrequency;
                break;
            default:
                _pollingFrequency = RemoteConfigService.Instance.Config.PassivePollingFrequency;
                StartPollingForUpdate();
                break;
            case User.OnlineStatus.InApp:
                _pollingFrequency = RemoteConfigService.Instance.Config.PassivePollingFrequency;
                StartPollingForUpdate();
                break;

            case User.OnlineStatus.InCasualGame:
                if (MultiplayerMatch.Opponent.onlineStatusMatchID == MultiplayerMatch.uuid)
                {
                    _pollingFrequency = RemoteConfigService.Instance.Config.LivePollingFrequency;
                }
                else
                {
                    _pollingFrequency = RemoteConfigService.Instance.Config.PassivePollingFrequency;
                }
                StartPollingForUpdate();
                break;
        }
    }

    /// <summary>
    /// Update polling needs a match, an active status, a game, the opponent's turn and an opponent
    /// not known to be Offline; failing any one returns false.
    /// </summary>
    protected virtual bool ShouldPollForUpdate()
    {
        if (!Melvenex.Assert.IsNotNull(MultiplayerMatch, "Polling: ShouldPollForUpdate: Match==null"))
        {
            return false;
        }
        if (!MultiplayerMatch.IsActiveStatus(MultiplayerMatch.status))
        {
            return false;
        }
        if (!Melvenex.Assert.IsNotNull(GameController.game, "Polling: ShouldPollForUpdate: GameController.Game==null"))
        {
            return false;
        }
        if (MultiplayerMatch.isLocalParticipantsTurn)
        {
            return false;
        }
        if (_opponentOnlineStatus == User.OnlineStatus.Offline)
        {
            return false;
        }
        return true;
    }

    protected void StartPollingForUpdate(bool force = false)
    {
        if (_pollingFrequency >= 10000)
        {
            _pollingFrequency = RemoteConfigService.Instance.Config.PassivePollingFrequency;
        }

        // force skips the ShouldPollForUpdate checks, but the frequency reset above still applies.
        if (!force && !ShouldPollForUpdate()) 
        {
            return;
        }

        // An existing timer is started again with its original frequency; a new _pollingFrequency
        // takes effect only after StopPollingForUpdate has cleared the timer.
        if (_pollingTimer == null)
        {
            _pollingTimer = new Timer(_pollingFrequency, true, () =>
            {
                if (!Melvenex.Assert.IsNotNull(MultiplayerMatch, "Polling: StartPollingForUpdate: Match==null"))
                {
                    return;
                }
                PollForUpdate();
            });
        }
        _pollingTimer.Start();
    }

    private void StopPollingForUpdate()
    {
        if (_pollingTimer != null)
        {
            _pollingTimer.Stop();
        }
        _pollingTimer = null;
    }

    public void PollForUpdate()
    {
        if (!Melvenex.Assert.IsNotNull(MultiplayerMatch, "Polling: PollForUpdate: Match==null"))
        {
            // With the match gone the timer is stopped so it does not keep polling a dead game.
            StopPollingForUpdate();
            return;
        }
        // With no known update date, any update date the server reports starts a reload.
        DateTime previousUpdate = MultiplayerMatch.updatedDate ?? DateTime.MinValue;
        MultiplayerMatch.FetchLastUpdate(response =>
        {
            if (!Melvenex.Assert.IsNotNull(MultiplayerMatch, "Polling: MultiplayerMatch.FetchLastUpdate: Match==null"))
            {
                return;
            }
            if (response.IsSuccess)
            {
                // The callback reads updatedDate after the fetch, so a reload starts only when the
                // date moved past the one captured above: a later date reloads, an equal one does
                // nothing, and a reload already in progress blocks another.
                if (MultiplayerMatch.updatedDate != null && MultiplayerMatch.updatedDate > previousUpdate && !_lockTillReloadCompletes)
                {
                    _lockTillReloadCompletes = true;
                    // The timer is stopped for the reload, so the poll stays idle until something
                    // calls StartPollingForUpdate again.
                    StopPollingForUpdate();
                    ReloadMatchData();
                }
            }
        });
    }

    #endregion

    #region Some Subclass Implemented Methods

    public void SetNames()
    {
        // The opponent's username labels the opposing player in the view.
        GameView.SetBadGuyName(MultiplayerMatch.OpponentUsername);
    }

    #endregion

    #region Network Status Handler

    protected virtual void HandleBadNetworkStatus(ModelResponse response)
    {
        // Successful responses and responses arriving after the game was left show no alert.
        if (response.IsSuccess)
        {
            return;
        }

        if (MultiplayerMatch == null)
        {
            return;
        }
        string title = "Failed";
        if (response.IsTimeout)
        {
            title = "Timed Out";
        }
        Alert.Instance.Show(title, "Oops! The network failed to load what we needed.", "Exit", "Retry", (int buttonIndex) =>
        {
            // Button 0 is "Exit"; exiting waits one second and goes through the GameController
            // singleton. Any other index, "Retry", hard-reloads the match.
            if (buttonIndex == 0)
            {
                GameController.DelayedLambda(1f, () =>
                {
                    global::GameController.Instance.ExitGame();
                });
            }
            else
            {
                GameController.HardReloadMatch();
            }
        }, false);
    }

    #endregion

    #region Game Actions

    public virtual bool ShouldAllowPlay()
    {
        // With no network an alert is shown and play is refused; a save in progress refuses play
        // silently.
        if (!NetworkUtility.IsNetworkReachable())
        {
            Alert.Instance.Show("No Network", "Oops! Network is unavailable. Please check your connection and try again.", (int buttonIndex) =>
            {
            }, false);
            return false;
        }
        if (GameController.isSaving) 
        { 
            return false; 
        }
        return true;
    }

    public virtual void HandleMuteMatch(Notification note)
    {
        // Both the game-over modal and the chat control follow the match's isMuted flag.
        GameView.casualGameOverModal.SetMuted(MultiplayerMatch.isMuted);
        GameView.SetChatMuted(MultiplayerMatch.isMuted);
    }

    protected virtual void ExitGameFromInvite(Notification note)
    {
        // Notifications whose userInfo is not a MultiplayerMatch are ignored.
        MultiplayerMatch matchFromInvite = note.userInfo as MultiplayerMatch;
        if (matchFromInvite == null)
        {
            return;
        }
        GoToInvitation(matchFromInvite);
    }

    protected void GoToInvitation(MultiplayerMatch match)
    {
        // The game view exits to the opponent screen, and the callback hands it the invited match
        // if the controller it gets is an OpponentViewController.
        RootView.Instance.ExitGameView(RootView.Instance.AppNavController.OpponentViewController, vc =>
        {
            OpponentViewController opponentVC = vc as OpponentViewController;
            if (opponentVC != null)
            {
                opponentVC.Match = match;
            }
        });
    }

    #endregion

}
