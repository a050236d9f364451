/*
 * Pull-to-refresh control. Each frame, Update compares the control's local y with YToRefresh and
 * flips between the pull and release states, animating the label and the arrow. Releasing below
 * the threshold raises RefreshTriggered. LastFetchTime is stored here and also rewrites the
 * last-updated label.
 */
using System;
using UnityEngine;

public class PullToRefresh : BehaviourBase {
    public event Action RefreshTriggered;

    enum State {
        PullToRefresh,
        ReleaseToRefresh
    }

    public Label pullToRefreshLabel;
    public Label fetchDateLabel;
    public tk2dBaseSprite RefreshArrowSprite;
    
    /// <summary>
    /// The threshold local y. Positions below it mean that releasing will refresh.
    /// </summary>
    public float YToRefresh;

    public Transform Transform;
    public tk2dUIItem UIItem;

    /// <summary>
    /// This starts as PullToRefresh, the enum default, so the first pull below the threshold
    /// animates to release.
    /// </summary>
    private State _state;
    private DateTime? _lastFetchTime;
    private GoTween _arrowTween;

    public DateTime? LastFetchTime {
        get { return _lastFetchTime; }
        set {
            _lastFetchTime = value;
            if (_lastFetchTime == null) {
                fetchDateLabel.text = "Last updated: N/A";
            }
            else {
                // The time is shown as, for example, "3:07 PM", with no date.
                fetchDateLabel.text = "Last updated: " + _lastFetchTime.Value.ToString("h:mm tt");
            }
        }
    }

    // -------------------
    // MonoBehaviour
    // -------------------

    public void Awake() {
        if (Transform == null) {
            Transform = CachedTransform;
        }

        // This goes through the setter, so the label reads N/A until the first fetch.
        LastFetchTime = null;
    }    
    
    public void Start() {
        UIItem.OnRelease += OnRelease;
    }
    
    public void OnRelease() {
        // Vertical position is past threshold.
        if (Transform.localPosition.y < YToRefresh) {
            // Trigger action.
            if (RefreshTriggered != null) {
                RefreshTriggered();
            }
        }
    }
    
    public void Update() {
        // State change from PullToRefresh to ReleaseToRefresh
        if (_state == State.PullToRefresh) {
            if (Transform.localPosition.y < YToRefresh) {
                AnimateToState(State.ReleaseToRefresh);
            }
        }
        // State change from ReleaseToRefresh to PullToRefresh
        else if (_state == State.ReleaseToRefresh) {
            if (Transform.localPosition.y >= YToRefresh) {
                AnimateToState(State.PullToRefresh);
            }
        }
    }

    private void AnimateToState(State state) {
        // A request for the current state does nothing, so no tween is restarted.
        if (_state == state) {
            return;
        }
        
        _state = state;

        // Stop tween if exists.
        if (_arrowTween != null) {
            // Any running tween is destroyed first, so two tweens never rotate the arrow at once.
            _arrowTween.destroy();
            _arrowTween = null;
        }

        Vector3 angles = Vector3.zero;
        if (_state == State.PullToRefresh) {
            pullToRefreshLabel.text = "Pull to Refresh...";
            // Rotation fix.
            RefreshArrowSprite.transform.localRotation = Quaternion.Euler(0F, 0F, 179.9F);
            angles.z = 0F;
        }
        else {
            pullToRefreshLabel.text = "Release to Refresh...";
            angles.z = 180F;
        }

        GoTweenConfig config = new GoTweenConfig();
        config.localRotation(angles, false);
        
        // Rotate arrow.
        _arrowTween = new GoTween(RefreshArrowSprite.transform, 0.2F, config);
        Go.addTween(_arrowTween);
    }
}
