/*
 * Connects a GameController and GameView to a single-player game against the computer, reading the
 * match and game from the controller as AIMatch and AIGame. While the game view is shown, it
 * listens for in-game invitations; an invitation carrying a MultiplayerMatch leaves the game view
 * for the opponent screen with that match set. Loading a game that is not over shows the boneyard
 * if needed and lets the computer move when it holds the turn. Saving reports completion at once,
 * and a win or a confirmed delete removes the AI match from the local user.
 */
using UnityEngine;
using System;

public class BaseAIGameControllerAgent : IGameControllerAgent {
    public GameController GameController { get; set; }
    public GameView GameView                      { get; set; }

    /// <summary>
    /// Null when the controller's match is not an AIMatch, because of the "as" cast; SetNames calls
    /// into it without a null check.
    /// </summary>
    public AIMatch AIMatch {
        get { return GameController.Match as AIMatch; }
    }

    public AIGame AIGame {
        get { return GameController.game as AIGame; }
    }

    public void OnApplicationPause(bool paused) {
    }

    public void UpdateGameViewForMatch() {
        GameView.casualGameOverModal.SetMuted(false);
        GameView.SetChatBadgeCount(0);
    }

    public virtual void GameDidAppear() {
        NotificationCenter.Instance.AddListener(ExitGameFromInvite, NotificationType.InviteReceivedInGame);
    }

    public virtual void GameWillDisappear() {
        NotificationCenter.Instance.RemoveListener(ExitGameFromInvite, NotificationType.InviteReceivedInGame);
    }

    public virtual void HandleGameLoaded() {
        if (AIGame.IsOver) {
            return;
        }

        AIGame.ShowBoneyardIfNecessary();

        // The computer moves right after load when it holds the turn, so a game saved on the
        // computer's turn resumes without waiting.
        if (AIGame.IsGoodGuysTurn == false) {
            AIGame.AIPlay();
        }
    }

    /// <summary>
    /// Nothing is written here; the controller is only told that the save finished.
    /// </summary>
    public virtual void SaveGame() {
        GameController.SaveCompleted();
    }

    public virtual void SubmitTurn() {
        GameController.SaveGame(null);
    }

    public virtual void RoundWon() {
    }

    public virtual void GameWon() {
        LocalUser.Instance.DeleteAIMatch(AIMatch);
    }

    public virtual void LoadMatch() {
    }

    public virtual void ExitGame(ViewController viewController = null) {
        RootView.Instance.ExitGameView(viewController);
    }

    public void ResignGame(Action<bool> resigned) {
    }

    public void DeleteGame(Action<bool> deleted)
    {
        // Button index 1 is "Delete"; any other index, including "Cancel" at 0, reports false to
        // the caller.
        Alert.Instance.Show("Delete?", "Are you sure you want to delete this game?", "Cancel", "Delete", delegate(int buttonIndex) {
            if (buttonIndex == 1) {
                DeleteAndExitGame (deleted);
            } else {
                deleted (false);
            }
        }, false);
    }

    void DeleteAndExitGame(Action<bool> deleted)
    {
        // With no AIMatch, nothing is deleted, the view does not exit and the callback gets false.
        if (AIMatch != null) {
            LocalUser.Instance.DeleteAIMatch (AIMatch);
            ExitGame ();
            deleted (true);
        } else {
            deleted (false);
        }
    }

    public void SetNames() {
        GameView.SetBadGuyName(AIMatch.ComputerName());
    }

    public bool ShouldAllowPlay() {
        return true;
    }

    public virtual void PlayerWillDraw(Bone bone) {
    }

    protected virtual void ExitGameFromInvite(Notification note) {
        MultiplayerMatch match = note.userInfo as MultiplayerMatch;

        if (match == null) {
            return;
        }

        GoToInvitation(match);
    }

    protected void GoToInvitation(MultiplayerMatch match) {
        // The callback receives the view controller reached after leaving the game view, and hands
        // it the invitation's match only if it is an OpponentViewController.
        RootView.Instance.ExitGameView(RootView.Instance.AppNavController.OpponentViewController, delegate(ViewController vc) {
            OpponentViewController opponentViewController = vc as OpponentViewController;

            if (opponentViewController != null) {
                opponentViewController.Match = match;
            }
        });
    }
}
