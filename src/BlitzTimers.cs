/*
 * Runs the countdown for one turn of a timed match and shows it on a player bar or an opponent
 * bar. StartATurn stores the turn's limits and calls SetUpForATurn, which clears the previous
 * turn's pulses, shows the bar for the side whose turn it is, slides the group when the side
 * changes and starts the countdown. Update then counts down each frame, fills the current bar,
 * starts pulse tweens when thresholds are crossed and posts BlitzTimerComplete when time runs out.
 * Reset hides both bars and stops the countdown.
 */
using UnityEngine;

public class BlitzTimers : BehaviourBase
{
    public BlitzTimerBar playerTimerBar; // player bar
    public BlitzTimerBar opponentTimerBar; // opponent bar
    public MatchTypeView matchTypeView;

    // Configs
    [HideInInspector]
    public int maxTime;

    public int timeTillWarning;
    public float postTimerPadding;
    public float hintAnimationRate;
    public float hintAnimationDepth;
    public float warningAnimationRate;
    public float warningAnimationDepth;
    public float secondaryAnimationRate;
    public float secondaryAnimationDepth;

    public Vector2 offsetPositionForOpponentTurn;

    private float _percent;
    private float _totalSecondsLeft;

    private BlitzTimerBar _currentTimerBar;

    private bool _runCountdown;
    private bool _isPlayer;

    private bool _isHintTimeTriggered;
    private bool _isWarningTimeTriggered;
    private bool _isPostCountdownTriggered;

    private GoTween _hintAnimation;
    private GoTween _warningAnimation;
    private GoTween _postCountdownAnimation;

    /// <summary>
    /// Seconds the user sees, without the padding. For example, a 10-second turn with 2 seconds of
    /// padding starts at 12 total, so this reads 10 and reaches 0 two seconds before the total
    /// does.
    /// </summary>
    private float UserTimer
    {
        get
        {
            var t = _totalSecondsLeft - postTimerPadding;
            return Mathf.Max(t, 0);
        }
    }

    public void Start()
    {
        Reset();
    }

    public void Reset()
    {
        // Reset position
        transform.localPosition = new Vector3(0, 0, transform.localPosition.z);

        if (playerTimerBar != null)
        {
            playerTimerBar.Reset();
            playerTimerBar.gameObject.SetActive(false);
        }

        if (opponentTimerBar != null)
        {
            opponentTimerBar.Reset();
            opponentTimerBar.gameObject.SetActive(false);
        }

        _currentTimerBar = null;
        _runCountdown = false;

        _isWarningTimeTriggered = false;

        // maxTime is the last value stored by StartATurn or set in the inspector, so this restores
        // a full turn's time without padding.
        _totalSecondsLeft = maxTime;
    }

    public void Update()
    {
        if (!_runCountdown) return;

        _totalSecondsLeft -= Time.deltaTime;

        // Clamp time
        if (_totalSecondsLeft <= 0)
        {
            // Once time reaches zero, StopAnimation clears _runCountdown, so the next frame
            // returns early and the notification is posted once per turn.
            _totalSecondsLeft = 0;

            StopAnimation(); // stop animating

            NotificationCenter.Instance.PostNotification(NotificationType.BlitzTimerComplete);
        }

        // This is here so that both timers fill up on the screen before switching
        if (_totalSecondsLeft <= postTimerPadding && !_isPostCountdownTriggered)
        {
            // From here until the end of the turn, Update stops writing FillAmount, and on
            // opponent turns the bar starts its alpha pulse.
            _isPostCountdownTriggered = true;
            StartPostCountdownAnimation();
        }

        // This flag is false after each turn setup, so the hint pulse starts on the first running
        // frame of every turn.
        if (!_isHintTimeTriggered)
        {
            _isHintTimeTriggered = true;
            StartHintAnimation();
        }

        if (!_isWarningTimeTriggered && UserTimer <= timeTillWarning)
        {
            _isWarningTimeTriggered = true;
            StartWarningAnimation();
        }

        // For example, with maxTime 30 and 15 seconds left, the bar fills to 0.5. The clamp keeps
        // a turn given more than maxTime seconds at a full bar.
        _percent = UserTimer / maxTime;
        _percent = Mathf.Min(_percent, 1);

        if (_currentTimerBar != null && !_isPostCountdownTriggered)
        {
            _currentTimerBar.FillAmount = _percent;
        }
    }

    public void StartATurn(bool isPlayer, float seconds, int maxTime, float postTimePadding)
    {
        // These replace the configured values, so later Reset calls and fill ratios use the most
        // recent turn's limits.
        this.maxTime = maxTime;
        this.postTimerPadding = postTimePadding;

        _totalSecondsLeft = seconds + postTimePadding;
        _isPlayer = isPlayer;

        SetUpForATurn();
    }

    // For reset turns
    void SetUpForATurn()
    {
        // Reset any stuff from the previous
        StopHintAnimation();
        // Stopping the hint tween also clears the hint and post-countdown flags. Stopping the
        // warning tween clears its flag. This lets each new turn trigger all three again.
        StopWarningAnimation();
        StopSecondaryAnimation();

        // The chosen bar must be assigned, because it is used without a null check. The other
        // side's bar is not hidden here.
        var turnBar = _isPlayer ? playerTimerBar : opponentTimerBar;
        turnBar.gameObject.SetActive(true);

        // The group slides only on the first turn or when the side changes, so consecutive turns
        // by the same side keep their position.
        if (_currentTimerBar == null || _currentTimerBar != turnBar)
        {
            AnimateTurn(_isPlayer);
        }

        _currentTimerBar = turnBar;

        if (matchTypeView != null)
        {
            matchTypeView.MoveForBlitzPlayerTurn(_isPlayer);
        }

        StartAnimation();
    }

    public void StartAnimation()
    {
        _runCountdown = true;
    }

    public void StopAnimation()
    {
        _runCountdown = false;
    }

    // What to do at the start hint time
    private void StartHintAnimation()
    {
        // Only player turns get the hint and warning pulses. Both tween _currentTimerBar, which
        // SetUpForATurn sets before the countdown runs.
        if (!_isPlayer) return;

        // An iteration count of -1 with PingPong loops HintAlpha back and forth until
        // StopHintAnimation destroys the tween.
        _hintAnimation = Go.to(_currentTimerBar, hintAnimationRate,
            new GoTweenConfig()
                .floatProp("HintAlpha", hintAnimationDepth)
                .setEaseType(GoEaseType.SineInOut)
                .setIterations(-1, GoLoopType.PingPong));
    }

    private void StopHintAnimation()
    {
        if (_hintAnimation != null)
        {
            _hintAnimation.destroy();
        }
        _hintAnimation = null;

        if (playerTimerBar != null)
        {
            playerTimerBar.HintAlpha = 1;
        }

        if (opponentTimerBar != null)
        {
            opponentTimerBar.HintAlpha = 1;
        }

        _isHintTimeTriggered = false;
        _isPostCountdownTriggered = false;
    }

    // What to do at the start warning time
    private void StartWarningAnimation()
    {
        if (!_isPlayer) return;

        // The warning pulse replaces the hint pulse on the same bar.
        if (_hintAnimation != null)
        {
            _hintAnimation.destroy();
        }

        _warningAnimation = Go.to(_currentTimerBar, warningAnimationRate,
            new GoTweenConfig()
                .floatProp("WarningAlpha", warningAnimationDepth)
                .setEaseType(GoEaseType.BounceInOut)
                .setIterations(-1, GoLoopType.PingPong));
    }

    private void StopWarningAnimation()
    {
        if (_warningAnimation != null)
        {
            _warningAnimation.destroy();
        }
        _warningAnimation = null;

        if (playerTimerBar != null)
        {
            playerTimerBar.WarningAlpha = 1;
        }

        if (opponentTimerBar != null)
        {
            opponentTimerBar.WarningAlpha = 1;
        }

        _isWarningTimeTriggered = false;
    }

    // What to do at the start secondary time
    private void StartPostCountdownAnimation()
    {
        // Only opponent turns get the end-of-turn alpha pulse.
        if (_isPlayer) return;

        _postCountdownAnimation = Go.to(_currentTimerBar, secondaryAnimationRate,
            new GoTweenConfig()
                .floatProp("Alpha", secondaryAnimationDepth)
                .setEaseType(GoEaseType.SineInOut)
                .setIterations(-1, GoLoopType.PingPong));
    }

    private void StopSecondaryAnimation()
    {
        if (_postCountdownAnimation != null)
        {
            _postCountdownAnimation.destroy();
        }
        _postCountdownAnimation = null;

        if (playerTimerBar != null)
        {
            playerTimerBar.Alpha = 1;
        }

        if (opponentTimerBar != null)
        {
            opponentTimerBar.Alpha = 1;
        }
    }

    // Moves the timers into place for whose turn it is
    private void AnimateTurn(bool isPlayer)
    {
        // The player's side sits at the origin and the opponent's side sits at the inspector
        // offset. Z is kept, so only x and y slide over 0.25 seconds.
        var newPosition = isPlayer ? new Vector3(0, 0, transform.localPosition.z)
                                                : new Vector3(offsetPositionForOpponentTurn.x, offsetPositionForOpponentTurn.y, transform.localPosition.z);

        Go.to(transform, 0.25f, new GoTweenConfig().localPosition(newPosition).setEaseType(GoEaseType.SineInOut));
    }
} // End of class
