/*
 * Runs a timed Blitz multiplayer match on top of the multiplayer agent: it queues a one-time
 * countdown, starts the turn timer once the countdown is done and the game is loaded, and asks the
 * match to reset its timer when the opponent passes or a hand is dealt on the player's turn. When
 * the timer runs out, play is refused and an update is polled for; a non-active match stops
 * polling and the timer, clears the stored Blitz match ID and posts the game-over modal once per
 * appearance. Leaving, resigning or accepting an invite during an active match asks for
 * confirmation and quits first. Network failures offer resign or a hard reload, and unread chats
 * are toasted once per match.
 */
using System;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using System.Collections.Generic;

public class BlitzMultiplayerGameControllerAgent : MultiplayerGameControllerAgent {
    private const string MatchIDForAlreadyToastedNumberOfUnreadChatsKey = "MatchIDForAlreadyToastedNumberOfUnreadChatsKeyInBlitz";
    private const string AlreadyToastedNumberOfUnreadChatsKey = "AlreadyToastedNumberOfUnreadChatsInBlitz";

    /// <summary>
    /// Set from HardReloadMatch until HandleGameLoaded clears it; ResetMatchTimer does nothing
    /// during that time.
    /// </summary>
    private bool _isHardReloadingGame;
    /// <summary>
    /// True from the timer-complete notification until StartTimers runs again; while true,
    /// ShouldAllowPlay returns false.
    /// </summary>
    private bool _hasTimerExpired;
    /// <summary>
    /// Keeps the quit/expired modal to one showing; reset in GameDidAppear and HardReloadMatch, and
    /// it also blocks play while set.
    /// </summary>
    private bool _hasShownQuitOrExpired;
    /// <summary>
    /// False only while a queued countdown has not finished; HandleGameLoaded starts timers only
    /// when it is true, and CountdownComplete starts them otherwise.
    /// </summary>
    private bool _hasShownCountdown;

    public BlitzMultiplayerMatch BlitzMultiplayerMatch {
        get { return MultiplayerMatch as BlitzMultiplayerMatch; }
    }

    public override void OnApplicationPause(bool paused) {
        base.OnApplicationPause(paused);

        // Only on resume is the match checked again; success reloads match data, and failure goes
        // to HandleBadNetworkStatus.
        if (!paused) {
            CheckForMatchStillExists();
        }
    }

    private void CheckForMatchStillExists() {
        BlitzMultiplayerMatch.CheckForBlitzMatch(MultiplayerMatch.uuid, delegate(ModelResponse response, BlitzMultiplayerMatch match) {
            if (response.IsSuccess) {
                ReloadMatchData();
            } else {
                HandleBadNetworkStatus(response);
            }
        });
    }

    public override void GameDidAppear () {
        AdsManager.Instance.RemoveBannerAd ();

        // The flag is cleared on the match so a later appearance of the same match does not replay
        // the countdown.
        if (BlitzMultiplayerMatch.shouldShowCountdown) {
            GameController.animationQueue.Add(new CountdownOperation(LocalUser.Instance.username, MultiplayerMatch.OpponentUsername, GameView));
            BlitzMultiplayerMatch.shouldShowCountdown = false;
            _hasShownCountdown = false;
        } else {
            _hasShownCountdown = true;
        }
        base.GameDidAppear();
        // The quit/expired guard is reset for each appearance, after the base registers its
        // listeners.
        _hasShownQuitOrExpired = false;
        NotificationCenter.Instance.AddListener(OnTimerComplete, NotificationType.BlitzTimerComplete);
        NotificationCenter.Instance.AddListener(ResetMatchTimer, NotificationType.BadGuyPassed);
        NotificationCenter.Instance.AddListener(HandDealt, NotificationType.HandDealt);
        NotificationCenter.Instance.AddListener(CountdownComplete, NotificationType.BlitzCountdownComplete);
        // Each appearance adds these handlers again, so the matching removal in GameWillDisappear
        // keeps one subscription per handler.
        GameView.blitzGameOverModal.DidTapRematch += DidTapRematchEventHandler;
        GameView.blitzGameOverModal.DidTapHome += DidTapHomeEventHandler;
    }

    public override void GameWillDisappear() {
        GameView.HideTimer();
        NotificationCenter.Instance.RemoveListener(OnTimerComplete, NotificationType.BlitzTimerComplete);
        NotificationCenter.Instance.RemoveListener(ResetMatchTimer, NotificationType.BadGuyPassed);
        NotificationCenter.Instance.RemoveListener(HandDealt, NotificationType.HandDealt);
        NotificationCenter.Instance.RemoveListener(CountdownComplete, NotificationType.BlitzCountdownComplete);
        GameView.blitzGameOverModal.DidTapRematch -= DidTapRematchEventHandler;
        GameView.blitzGameOverModal.DidTapHome -= DidTapHomeEventHandler;
        base.GameWillDisappear();
    }

    protected override void StartPollingFromOpponentOnlineStatusUpdate() {
        if (BlitzMultiplayerMatch == null) {
            return;
        }

        if (BlitzMultiplayerMatch.Opponent == null) {
            return;
        }

        _pollingFrequency = RemoteConfigService.Instance.Config.LivePollingFrequency;

        string opponentOnlineMatchStatusUpdateMatchID = BlitzMultiplayerMatch.GetOpponentOnlineStatusMatchID();

        // The argument is false only when the opponent's online-status update refers to this very
        // match.
        if (opponentOnlineMatchStatusUpdateMatchID == BlitzMultiplayerMatch.uuid) {
            StartPollingForUpdate(false);
        } else {
            StartPollingForUpdate(true);
        }
    }

    protected override bool ShouldPollForUpdate() {
        return base.ShouldPollForUpdate();
    }

    void StartTimers() {
        // Timers start only for an existing, active match with a loaded game; the view gets whose
        // turn it is, the remaining time, the full duration and the post-move padding.
        if (BlitzMultiplayerMatch == null) {
            return;
        }

        if (BlitzMultiplayerMatch.IsActiveStatus(BlitzMultiplayerMatch.status) == false) {
            return;
        }

        if (GameController.game == null) {
            return;
        }

        GameView.StartTimer(BlitzMultiplayerMatch.isLocalParticipantsTurn,
            BlitzMultiplayerMatch.TimeRemaining,
            BlitzMultiplayerMatch.TimerDuration,
            BlitzMultiplayerMatch.PostMovePadding);
        _hasTimerExpired = false;
    }

    void OnTimerComplete(Notification note) {
        // Expiry is recorded before polling, so play is refused at once; the network indicator
        // shows only when time ran out on the local player's turn.
        _hasTimerExpired = true;

        if (MultiplayerMatch.isLocalParticipantsTurn) {
            InGameNetworkActivityIndicator.Instance.Show();
        }

        StartPollingForUpdate(true);
    }

    void ResetMatchTimer(Notification note) {
        // During a hard reload the timer is not reset; StartTimers runs only after a successful
        // reset, so a failed reset leaves the view's timer as it was.
        if (_isHardReloadingGame) {
            return;
        }

        BlitzMultiplayerMatch.ResetMatchTimer(delegate(ModelResponse response) {
            if (response.IsSuccess) {
                StartTimers();
            }
        });
    }

    void HandDealt(Notification note) {
        // Only a deal on the local player's turn resets the timer.
        if (GameController.game.IsGoodGuysTurn) {
            ResetMatchTimer(note);
        }
    }

    void CountdownComplete(Notification note) {
        _hasShownCountdown = true;
        StartTimers();
    }

    public override void HandleGameLoaded() {
        base.HandleGameLoaded();

        // Without a pending countdown the timer starts here; with one, CountdownComplete starts it
        // when the countdown ends.
        if (_hasShownCountdown) {
            StartTimers();
        }

        HandleUnreadChats();

        // Cleared last, so timer resets stay suppressed for the whole load.
        _isHardReloadingGame = false;
    }

    protected override void HandleCompletedTurn() {
        base.HandleCompletedTurn();

        // Timers restart after each completed turn so the view follows the new turn holder.
        StartTimers();
    }

    public override void LoadSavedGame() {
        // Loads straight through the controller; the base implementation is not called.
        GameController.LoadSavedGame();
    }

    public override void GameWon() {
        // Polling and the timer stop before the base win handling runs.
        HandleGameOver();
        base.GameWon();
    }

    protected override void HandleNonActiveMatch() {
        HandleGameOver();
        // The modal path runs only when the game itself is not over and the modal has not yet been
        // shown; a copy of the game is posted with GoodGuyDroppedBone first.
        if (!GameController.game.IsOver && !_hasShownQuitOrExpired) {
            _hasShownQuitOrExpired = true;
            NotificationCenter.Instance.PostNotification(NotificationType.GoodGuyDroppedBone, GameController.game.Copy());
            ShowQuitOrExpiredModal();
        }
    }

    void HandleGameOver() {
        StopPolling(false);
        GameView.StopTimer();
        GameView.HideTimer();
        LocalUser.Instance.BlitzMatchID = null;
    }

    void ShowQuitOrExpiredModal() {
        GameView.blitzGameOverModal.PlayerWon = MultiplayerMatch.localParticipant.DidIWin();

        // Quit maps to Resigned, TimeExpired to Expired, and any other status to Completed; the
        // notification is posted only after these fields are set.
        if (MultiplayerMatch.status == MultiplayerMatch.Status.Quit) {
            GameView.blitzGameOverModal.GameEnded = MultiplayerGameOverModal.GameEndedType.Resigned;
        } else if (MultiplayerMatch.status == MultiplayerMatch.Status.TimeExpired) {
            GameView.blitzGameOverModal.GameEnded = MultiplayerGameOverModal.GameEndedType.Expired;
        } else {
            GameView.blitzGameOverModal.GameEnded = MultiplayerGameOverModal.GameEndedType.Completed;
        }        

        NotificationCenter.Instance.PostNotification(NotificationType.GameQuitOrExpired);
    }

    void DidTapRematchEventHandler() {
        RatePrompt.PromptIfNeeded();
        PlayBlitzAgain();
    }

    void PlayBlitzAgain() {
        // The stored match ID is cleared before leaving; registered users and guests pass
        // different view controllers as ignored, and the resulting OpponentSelectViewController
        // gets a fresh BlitzMultiplayerMatch.
        LocalUser.Instance.BlitzMatchID = null;

        List<ViewController> ignoredViewControllers = new List<ViewController>();
        ignoredViewControllers.Add(RootView.Instance.AppNavController.GameListViewController);
        if (Session.Instance.IsRegisteredUser) {
            ignoredViewControllers.Add(RootView.Instance.AppNavController.MultiplayerMatchTypeSelectViewController);
            ignoredViewControllers.Add(RootView.Instance.AppNavController.MultiplayerOpponentSelectViewController);
        }
        else {
            ignoredViewControllers.Add(RootView.Instance.AppNavController.SinglePlayerMatchTypeSelectViewController);
            ignoredViewControllers.Add(RootView.Instance.AppNavController.SinglePlayerBlitzOpponentSelectViewController);
        }

        RootView.Instance.ExitGameView(ignoredViewControllers,
            delegate(ViewController vc) {
                OpponentSelectViewController opponentSelectViewController = vc as OpponentSelectViewController;

                if (opponentSelectViewController != null) {
                    opponentSelectViewController.match = new BlitzMultiplayerMatch();
                }
            }
        );
    }

    void DidTapHomeEventHandler() {
        ExitGame();
    }

    public override void ExitGame(ViewController viewController = null) {
        // A missing or non-active match exits at once; an active one needs a confirmed resign.
        if (BlitzMultiplayerMatch == null || BlitzMultiplayerMatch.IsActiveStatus(BlitzMultiplayerMatch.status) == false) {
            ExitBlitzGameToViewController(viewController);
        } else {
            ConfirmResignAndExit(viewController);
        }
    }

    public override void ResignGame(Action<bool> resigned) {
        string message = "Resigning the game will result in a loss. Are you sure you want to resign the match?";
        
        Alert.Instance.Show("Resign?", message, "Cancel", "Resign", delegate(int buttonIndex) {
            // Index 1 is "Resign"; resigned(true) is reported as soon as the quit request is sent,
            // before its response arrives.
            if (buttonIndex == 1) {
                QuitAndExitGame();
                resigned(true);
            } else {
                resigned(false);
            }
        }, false);
    }

    void ExitBlitzGameToViewController(ViewController viewController) {
        LocalUser.Instance.BlitzMatchID = null;
        RootView.Instance.ExitGameView(viewController);
    }

    void ConfirmResignAndExit(ViewController viewController) {
        Alert.Instance.Show("Resign & Exit?", "Exiting the game will result in a loss. Are you sure you want to resign the match?", "Exit", "Play On!", delegate(int buttonIndex) {
            // Here index 0 is "Exit" and index 1 is "Play On!", the reverse of ResignGame's
            // layout; playing on reloads match data.
            if (buttonIndex == 0) {
                QuitAndExitGame(viewController);
            } else if (buttonIndex == 1) {
                ReloadMatchData();
            }
        }, false);
    }

    void QuitAndExitGame(ViewController viewController = null) {
        QuitAndExitGame(viewController, onComplete: null);
    }

    void QuitAndExitGame(ViewController viewController, Action onComplete) {

        // The callback does not check the response: the status becomes Quit and the view exits
        // either way.
        BlitzMultiplayerMatch.Quit(delegate(ModelResponse response) {
            BlitzMultiplayerMatch.status = BlitzMultiplayerMatch.Status.Quit;
            ExitBlitzGameToViewController(viewController);
            if (onComplete != null) {
                onComplete();
            }
        });
    }

    public override bool ShouldAllowPlay() {
        // An expired timer or a shown quit/expired modal refuses play before the base check is
        // asked.
        if (_hasTimerExpired) {
            return false;
        }

        if (_hasShownQuitOrExpired) {
            return false;
        }

        return base.ShouldAllowPlay();
    }

    protected override void HandleBadNetworkStatus(ModelResponse response) {
        if (response.IsSuccess) {
            return;
        }

        BlitzMultiplayerMatchResponse blitzResponse = response as BlitzMultiplayerMatchResponse;

        // A match that no longer exists ends with an alert that clears the controller's match and
        // exits; timeouts and other failures offer resign or retry.
        if (blitzResponse == BlitzMultiplayerMatchResponse.MatchDoesntExist) {
            Alert.Instance.Show("Expired", "Match has expired", delegate(int buttonIndex) {
                this.GameController.Match = null;
                ExitGame();
            }, false);
        } else if (response.IsTimeout) {
            ShowNonSuccessStatusAlert("Timed Out");
        } else {
            ShowNonSuccessStatusAlert("Failed");
        }
    }

    void ShowNonSuccessStatusAlert(string title) {
        Alert.Instance.Show(title, "Oops! The network failed to load what we needed.", "Resign", "Retry", delegate(int buttonIndex) {
            if (buttonIndex == 0) {
                // "Resign" clears the match and exits through DelayedLambda with a delay of 1;
                // "Retry" hard-reloads.
                GameController.DelayedLambda(1, delegate() {
                    this.GameController.Match = null;
                    ExitGame();
                });
            } else {
                HardReloadMatch();
            }
        }, false);
    }

    void HardReloadMatch() {
        // The guard is reset so the modal can show again after reload; _isHardReloadingGame stays
        // true until HandleGameLoaded.
        _hasShownQuitOrExpired = false;
        _isHardReloadingGame = true;
        GameController.HardReloadMatch();
    }

    /// <summary>
    /// Count of chats already toasted, stored with the ID of its match; reading it under a
    /// different match first stores 0 with the current ID, so counts never carry across matches.
    /// </summary>
    private int AlreadyToastedNumberOfUnreadChats {
        get {
            if (BlitzMultiplayerMatch.uuid != ObscuredPrefs.GetString(MatchIDForAlreadyToastedNumberOfUnreadChatsKey, null))
            {
                AlreadyToastedNumberOfUnreadChats = 0;
            }
            return ObscuredPrefs.GetInt(AlreadyToastedNumberOfUnreadChatsKey, 0);           
        }
        set {
            ObscuredPrefs.SetString(MatchIDForAlreadyToastedNumberOfUnreadChatsKey, BlitzMultiplayerMatch.uuid);
            ObscuredPrefs.SetInt(AlreadyToastedNumberOfUnreadChatsKey, value);
        }
    }

    void HandleUnreadChats() {
        // Example: 5 unread and 3 already toasted gives 2, so only the two latest opponent
        // messages are fetched; if unread is below toasted, the result is negative and nothing
        // shows.
        int unreadChats = BlitzMultiplayerMatch.numberUnreadChats - AlreadyToastedNumberOfUnreadChats;

        if (unreadChats > 0)
        {
            ShowUnreadChats(unreadChats);
        }

        // Stored before the asynchronous fetch returns, so messages from a failed fetch are not
        // fetched again on the next load.
        AlreadyToastedNumberOfUnreadChats = BlitzMultiplayerMatch.numberUnreadChats;
    }

    void ShowUnreadChats(int numberOfUnreadChats) {
        BlitzMultiplayerMatch.GetLatestChatMessagesFromOpponent(numberOfUnreadChats, delegate(ModelResponse response, List<string> messages) {
            if (response.IsSuccess && messages != null) {
                ShowUnreadChatsInToast(messages);
            }
        });
    }

    void ShowUnreadChatsInToast(List<string> unreadChats) {
        // One toast per message, in list order.
        foreach (string message in unreadChats) {
            Toast.Instance.Show(message);
        }
    }

    protected override void ExitGameFromInvite(Notification note) {
        MultiplayerMatch match = note.userInfo as MultiplayerMatch;

        if (match == null) {
            return;
        }

        // Without an active match, the invitation is opened directly; otherwise "Exit" quits
        // before opening it and "Play On!" reloads match data.
        if (BlitzMultiplayerMatch == null || BlitzMultiplayerMatch.IsActiveStatus(BlitzMultiplayerMatch.status) == false) {
            LocalUser.Instance.BlitzMatchID = null;
            GoToInvitation(match);
        } else {
            Alert.Instance.Show("Accept & Resign?", "You have an invitation! Accepting the invitation will resign the game, which will result of a loss. Are you sure you want to resign the match?", "Exit", "Play On!", delegate(int buttonIndex) {
                if (buttonIndex == 0) {
                    BlitzMultiplayerMatch.Quit(delegate(ModelResponse response) {
                        BlitzMultiplayerMatch.status = BlitzMultiplayerMatch.Status.Quit;
                        LocalUser.Instance.BlitzMatchID = null;
                        GoToInvitation(match);
                    });
                } else if (buttonIndex == 1) {
                    ReloadMatchData();
                }
            }, false);
        }
    }
}
