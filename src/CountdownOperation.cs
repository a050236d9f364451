/*
 * Plays the blitz intro. The player name, "vs" and the opponent name fade in one after another,
 * the three then fade out together, and "GO!" fades in and back out. All steps form one
 * GoTweenChain. When it completes, both objects are deactivated, BlitzCountdownComplete is posted
 * and Completed is set. The CountdownScale and CountdownAlpha properties let one tween drive all
 * three countdown labels at once, and their getters read only the player name label.
 */
using System.Collections;
using System.Collections.Generic;

public class CountdownOperation : GameViewOperation
{
    private Countdown _countdown;
    private DoubleLabel _goDoubleLabel;
    private string _playerName;
    private string _opponentName;
    /// <summary>
    /// Labels start at this scale, and each fade-in tween shrinks its label to 1.
    /// </summary>
    private float _startScale = 2f;

    public float CountdownScale
    {
        get
        {
            return _countdown.playerNameDoubleLabel.Scale;
        }
        set
        {
            _countdown.playerNameDoubleLabel.Scale = value;
            _countdown.vsDoubleLabel.Scale = value;
            _countdown.opponentNameDoubleLabel.Scale = value;
        }
    }

    public float CountdownAlpha
    {
        get
        {
            return _countdown.playerNameDoubleLabel.Alpha;
        }
        set
        {
            _countdown.playerNameDoubleLabel.Alpha = value;
            _countdown.vsDoubleLabel.Alpha = value; 
            _countdown.opponentNameDoubleLabel.Alpha = value;
        }
    }


    private float _fadeDuration = 0.15f;
    private float _betweenDuration = 0.1f;
    private float _holdDuration = 0.65f;
    private GoTweenChain _chain;

    public CountdownOperation(string playerName, string opponentName, GameView gameView) : base(gameView)
    {
        _countdown = gameView.countdown;
        _goDoubleLabel = gameView.blitzGoDoubleLabel;
        _playerName = playerName;
        _opponentName = opponentName;
    }

    public override IEnumerator Run()
    {                    
        StartTween();
        
        while (true)
        {          
            yield return null;
        }
    }

    /// <summary>
    /// The text and zero alpha are applied in onBegin, so a label's text changes only when its step
    /// in the chain begins, not when the chain is built.
    /// </summary>
    private GoTween CreateFadeInTween(DoubleLabel label, string text)
    {
        return new GoTween(label, _fadeDuration, new GoTweenConfig()
        .onBegin(t => 
        {
            label.SetText(text);
            label.Alpha = 0f;
        })
        .floatProp("Alpha", 1f)
        .floatProp("Scale", 1f)
        .setEaseType(GoEaseType.CubicOut));
    }

    private GoTween CreateFadeOutCountdownTween()
    {
        // Tweens this operation's CountdownAlpha, which fades all three countdown labels together.
        return new GoTween(this, _fadeDuration, new GoTweenConfig()
        .floatProp("CountdownAlpha", 0f));
    }

    private GoTween CreateFadeOutGoTween()
    {
        return new GoTween(_goDoubleLabel, _fadeDuration, new GoTweenConfig()
        .floatProp("Alpha", 0f));
    }

    private void StartTween()
    {
        _countdown.CachedGameObject.SetActive(true);
        // All labels start hidden and enlarged before the chain begins.
        CountdownAlpha = 0f;
        CountdownScale = _startScale;

        _goDoubleLabel.CachedGameObject.SetActive(true);
        _goDoubleLabel.Alpha = 0f;
        _goDoubleLabel.Scale = _startScale;
        
        var playerNameAlphaTween = CreateFadeInTween(_countdown.playerNameDoubleLabel, _playerName);
        var vsTextAlphaTween = CreateFadeInTween(_countdown.vsDoubleLabel, "vs");
        var opponentNameAlphaTween = CreateFadeInTween(_countdown.opponentNameDoubleLabel, _opponentName);
        var countdownAlphaTween = CreateFadeOutCountdownTween();
        var goAlphaTween = CreateFadeInTween(_goDoubleLabel, "GO!");
        var goOutAlphaTween = CreateFadeOutGoTween();

        _chain = new GoTweenChain();
        // Timing with hold 0.65 and fade 0.15: the player name starts at 0.65s, vs at 1.45s and
        // the opponent name at 2.25s. The countdown fades out at 3.05s, GO! fades in at 3.3s
        // (3.05+0.15+0.1) and fades out at 4.15s (3.3+0.15+0.7), and the chain ends at 4.3s.
        _chain.appendDelay(_holdDuration)
            .append(playerNameAlphaTween)
            .appendDelay(_holdDuration)
            .append(vsTextAlphaTween)
            .appendDelay(_holdDuration)
            .append(opponentNameAlphaTween)
            .appendDelay(_holdDuration)
            .append(countdownAlphaTween)
            .appendDelay(_betweenDuration)
            .append(goAlphaTween)
            .appendDelay(0.7f)
            .append(goOutAlphaTween);
        _chain.autoRemoveOnComplete = true;
        _chain.setOnCompleteHandler(c => 
        {
            _countdown.CachedGameObject.SetActive(false);
            _goDoubleLabel.CachedGameObject.SetActive(false);
            NotificationCenter.Instance.PostNotification(NotificationType.BlitzCountdownComplete);
            Completed = true;
        });
        _chain.play();
    }

    public override void Cancel()
    {
        // Calls complete before destroy. Only the countdown object is then hidden explicitly here,
        // not the GO! label.
        if(_chain != null)
        {
            _chain.complete();
            _chain.destroy();
        }

        _countdown.CachedGameObject.SetActive(false);
        Canceled = true;
    }
}
