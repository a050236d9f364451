/*
 * Shows matching-progress text driven by the BlitzMatchingViewController on the same game object.
 * It subscribes to that controller's status and online-change events on enable and unsubscribes on
 * disable. The joined text is held back until at least 2 seconds after the challenged text first
 * appeared, using a delayed callback that checks a cancel flag set on disable.
 */
using UnityEngine;
using System;

public class BlitzMatchingStatusView : BehaviourBase {

  public Label matchingStatusLabel;

  const float _challengedStatusDelayTime = 2f;

  BlitzMatchingViewController _viewController;
  float _challengedStatusChangeTime;
  bool _cancelDelayedSetJoinedStatus;

  public void OnEnable() {
    // Both values are reset on each enable, so a new session starts with no recorded challenge
    // time and no pending cancel.
    _challengedStatusChangeTime = 0f;
    _cancelDelayedSetJoinedStatus = false;

    _viewController = GetComponent<BlitzMatchingViewController>();
    if (_viewController != null) {
      _viewController.MatchingStatusDidChange += MatchingStatusDidChange;
    }
    if (_viewController != null) {
      _viewController.IsOpponentOnlineDidChange += IsOpponentOnlineDidChange;
    }
  }

  public void OnDisable() {
    _cancelDelayedSetJoinedStatus = true;

    if (_viewController != null) {
      _viewController.MatchingStatusDidChange -= MatchingStatusDidChange;
    }
    if (_viewController != null) {
      _viewController.IsOpponentOnlineDidChange -= IsOpponentOnlineDidChange;
    }
  }

  private void MatchingStatusDidChange(BlitzMatchingViewController viewController) {
    UpdateStatus();
  }

  private void IsOpponentOnlineDidChange(BlitzMatchingViewController viewController) {
    UpdateStatus();
  }

  private void UpdateStatus() {
    switch (_viewController.CurrentMatchingStatus) {
      case BlitzMatchingViewController.MatchingStatus.Challenged:
        SetChallengedStatus();
        break;
      case BlitzMatchingViewController.MatchingStatus.Joined:
        DelayedSetJoinedStatus();
        break;
      default:
        matchingStatusLabel.text = String.Empty;
        break;
    }
  }

  private void SetChallengedStatus() {
    // A value of zero means no challenge has been recorded yet, so only the first challenged
    // update stamps the time.
    if (_challengedStatusChangeTime == 0f) {
      _challengedStatusChangeTime = Time.time;
    }

    if (_viewController.match.isRandom) {
      matchingStatusLabel.text = GetRandomChallengedStatus();
    } else {
      matchingStatusLabel.text = GetNonRandomChallengedStatus();
    }
  }

  private void DelayedSetJoinedStatus() {
    // For example, a challenge at t = 10 and a join at t = 10.5 delays the joined text by another
    // 1.5 seconds. With no recorded challenge, the elapsed time is the full Time.time, so the text
    // usually shows at once.
    var delayTimeSinceChanged = Time.time - _challengedStatusChangeTime;

    if (delayTimeSinceChanged > _challengedStatusDelayTime) {
      SetJoinedStatus();
    } else {
      var remainingDelayTime = _challengedStatusDelayTime - delayTimeSinceChanged;
      DelayedLambda(remainingDelayTime, () => {
        // OnDisable sets this flag, so a delayed update does not write to the label after the view
        // has been disabled.
        if (_cancelDelayedSetJoinedStatus) {
          return;
        }

        SetJoinedStatus();
      });
    }
  }

  private void SetJoinedStatus() {
    // The offline check comes first, so an offline opponent always shows the waiting text, whether
    // or not the match is random.
    if (!_viewController.IsOpponentOnline) {
      matchingStatusLabel.text = GetOfflineJoinedStatus();
    } else if (_viewController.match.isRandom) {
      matchingStatusLabel.text = GetRandomJoinedStatus();
    } else {
      matchingStatusLabel.text = GetNonRandomJoinedStatus();
    }
  }

  private string GetNonRandomChallengedStatus() {
    return "Challenge sent...";
  }

  private string GetRandomChallengedStatus() {
    return "Waiting for random opponent...";
  }

  private string GetNonRandomJoinedStatus() {
    if (_viewController.match.IsLocalUserChallenger) {
      return "They accepted. Starting match...";
    }
    return "Starting match...";
  }

  private string GetOfflineJoinedStatus() {
    return "Waiting for opponent...";
  }

  private string GetRandomJoinedStatus() {
    return "Opponent found! Starting match...";
  }
}
