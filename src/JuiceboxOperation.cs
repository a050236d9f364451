/*
 * Shows a short pop-up text on the juice box. Run picks the text and sound from the Type, sets the
 * text and starts a chain: scale and fade in over 0.15 s, hold for 1 s, fade out over 0.15 s. The
 * chain's completion handler hides the box and sets Completed. Run keeps yielding every frame and
 * never ends on its own. Cancel completes and destroys the chain, then hides the box.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class JuiceboxOperation : GameViewOperation
{
    public enum Type {
        None,
        FivePoints,
        TenPoints,
        FifteenPoints,
        TwentyPoints,
        TwentyFivePoints,
        ThirtyPoints,
        ThirtyFivePoints,
        Pass,
        NewRound,
        PlayAgain,
        Domino,
        Locked,
    }

    float _startScale = 0.5f;
    float _fadeDuration = 0.15f;

    JuiceBox _juiceBox;
    JuiceboxOperation.Type _type;
    bool _isGoodGuy;
    string _text;
    GoTweenChain _chain;
    AudioManager.Sound _sound;

    public JuiceboxOperation(GameView gameView, bool isGoodGuy, JuiceboxOperation.Type type) :base(gameView)
    {
        _type = type;
        _isGoodGuy = isGoodGuy;
        _juiceBox = gameView.juiceBox;
    }

    /// <summary>
    /// With this constructor _type stays None, so PickCorrectTextAndSound keeps the given text and
    /// sets no sound.
    /// </summary>
    public JuiceboxOperation(GameView gameView, bool isGoodGuy, string text) :base(gameView)
    {
        _text = text;
        _isGoodGuy = isGoodGuy;
        _juiceBox = gameView.juiceBox;
    }

    public override IEnumerator Run()
    {
        PickCorrectTextAndSound();
        _juiceBox.UpdateText(_text);
        StartTween();

        while (true) {
            yield return null;
        }
    }

    void PickCorrectTextAndSound() {
        // For the point types, the good guy hears a sound for that amount, while the opponent
        // always hears ScoreOpponent.
        switch (_type) {
        case JuiceboxOperation.Type.FivePoints:
            _text = "5 Points!";
            if (_isGoodGuy) {
                _sound = AudioManager.Sound.Score5;
            } else {
                _sound = AudioManager.Sound.ScoreOpponent;
            }
            break;
        case JuiceboxOperation.Type.TenPoints:
            _text = "10 Points!";
            if (_isGoodGuy) {
                _sound = AudioManager.Sound.Score10;
            } else {
                _sound = AudioManager.Sound.ScoreOpponent;
            }
            break;
        case JuiceboxOperation.Type.FifteenPoints:
            _text = "15 Points!";
            if (_isGoodGuy) {
                _sound = AudioManager.Sound.Score15;
            } else {
                _sound = AudioManager.Sound.ScoreOpponent;
            }
            break;
        case JuiceboxOperation.Type.TwentyPoints:
            _text = "20 Points!";
            if (_isGoodGuy) {
                _sound = AudioManager.Sound.Score20;
            } else {
                _sound = AudioManager.Sound.ScoreOpponent;
            }
            break;
        case JuiceboxOperation.Type.TwentyFivePoints:
            _text = "25 Points!";
            if (_isGoodGuy) {
                _sound = AudioManager.Sound.Score25;
            } else {
                _sound = AudioManager.Sound.ScoreOpponent;
            }
            break;
        case JuiceboxOperation.Type.ThirtyPoints:
            _text = "30 Points!";
            if (_isGoodGuy) {
                _sound = AudioManager.Sound.Score30;
            } else {
                _sound = AudioManager.Sound.ScoreOpponent;
            }
            break;
        case JuiceboxOperation.Type.ThirtyFivePoints:
            _text = "35 Points!";
            if (_isGoodGuy) {
                _sound = AudioManager.Sound.Score35;
            } else {
                _sound = AudioManager.Sound.ScoreOpponent;
            }
            break;
        case JuiceboxOperation.Type.PlayAgain:
            _text = "Play Again";
            _sound = AudioManager.Sound.None;
            break;
        case JuiceboxOperation.Type.Pass:
            _text = "Pass!";
            _sound = AudioManager.Sound.Pass;
            break;
        case JuiceboxOperation.Type.NewRound:
            _text = "New Round";
            _sound = AudioManager.Sound.Wash;
            break;
        case JuiceboxOperation.Type.Domino:
            _text = "Domino!";
            _sound = AudioManager.Sound.WonRound;
            break;
        case JuiceboxOperation.Type.Locked:
            _text = "Locked!";
            _sound = AudioManager.Sound.Locked;
            break;
        // Covers None: _text is left as it was and no sound plays.
        default:
            _sound = AudioManager.Sound.None;
            break;
        }
    }

    void StartTween()
    {
        _juiceBox.CachedGameObject.SetActive(true);
        // Starts small and transparent so the in-tween grows it to full size.
        _juiceBox.Scale = _startScale;
        _juiceBox.Alpha = 0;
        
        // The sound starts with the in-animation instead of waiting for the box to appear fully.
        AudioManager.Instance.PlaySound(_sound);
        
        var inAnimation = new GoTween(_juiceBox, _fadeDuration, new GoTweenConfig()
                                      .floatProp("Alpha", 1)
                                      .floatProp("Scale", 1)
                                      .setEaseType (GoEaseType.BackOut)
                                      );
        var outAnimation = new GoTween(_juiceBox, _fadeDuration, new GoTweenConfig()
                                       .floatProp("Alpha", 0)
                                       .floatProp("Scale", _startScale)
                                       .setEaseType (GoEaseType.BackIn)
                                       );
        
        _chain = new GoTweenChain();
        // About 1.3 s in total: 0.15 s in, 1 s hold, 0.15 s out.
        _chain.append(inAnimation)
            .appendDelay(1f)
            .append(outAnimation);
        
        _chain.autoRemoveOnComplete = true;
        _chain.setOnCompleteHandler(c => {
            _juiceBox.CachedGameObject.SetActive(false);
            Completed = true;
        });
        
        _chain.play();
    }

    public override void Cancel()
    {
        // The chain exists only after Run has started; cancelling earlier just hides the box.
        if (_chain != null) {
            _chain.complete();
            _chain.destroy();
        }
        _juiceBox.CachedGameObject.SetActive(false);
        Canceled = true;
    }
}
