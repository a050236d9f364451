/*
 * Drives the labels, fade and scale of a game-over panel. Awake caches the AlphaGroup that the
 * Alpha property reads and writes, so Alpha can only be used after Awake has run. Setting
 * PlayerWon stores the result and immediately calls the virtual Layout, which highlights the
 * winner's name and score. The name, score and position setters write straight to their labels or
 * to the cached transform.
 */
using UnityEngine;

public class GameOverModal : BehaviourBase {

    /// <summary>
    /// Assigned from outside; each setter below writes to one of these labels without checking it
    /// first.
    /// </summary>
    public Label resultText,
                 resultBackText,
                 playerScoreLabel,
                 playerNameLabel,
                 opponentScoreLabel,
                 opponentNameLabel;


	const string YouWinText = "YOU WIN!";
	const string YouLoseText = "YOU LOSE!";

	AlphaGroup _alpha;
    protected bool _playerWon;

    /// <summary>
    /// Write-only, and every assignment re-runs Layout, so an override of Layout in a derived class
    /// sees the new value.
    /// </summary>
    public bool PlayerWon
    {
        set {
            _playerWon = value;
            Layout();
        }
    }

    public void Awake()
    {
        _alpha = GetComponent<AlphaGroup>();
    }

    public float Alpha
    {
        get{
            return _alpha.Alpha;
        }
        set {
            _alpha.Alpha = value;
        }
    }

    /// <summary>
    /// The getter reports only x, while the setter scales x and y equally and pins z at 1.
    /// </summary>
    public float Scale
    {
        get {
            return CachedTransform.localScale.x;
        }
        set {
            CachedTransform.localScale = new Vector3(value,value,1);
        }
    }

    public void SetPlayerName(string name)
    {
        playerNameLabel.text = name;
    }

    public void SetOpponentName(string name)
    {
        opponentNameLabel.text = name;
    }

    public void SetPlayerScore(string score)
    {
        playerScoreLabel.text = score;
    }

    public void SetOpponentScore(string score)
    {
        opponentScoreLabel.text = score;
    }

    public void MoveToPosition(Vector3 pos)
    {
        CachedTransform.localPosition = pos;
    }

    /// <summary>
    /// Writes the same win or lose string, chosen by _playerWon, to both the front and back result
    /// labels.
    /// </summary>
    protected void SetResultText()
    {
        if(_playerWon)
        {
            resultText.text = YouWinText;
            resultBackText.text = YouWinText;
        }
        else
        {
            resultText.text = YouLoseText;
            resultBackText.text = YouLoseText;
        }
    }

    /// <summary>
    /// Example: with _playerWon false, both opponent labels get PlayerNameHighlightedColor and both
    /// player labels get PlayerNameColor.
    /// </summary>
    protected virtual void Layout()
    {
        playerNameLabel.Color = _playerWon ? GameLayout.PlayerNameHighlightedColor : GameLayout.PlayerNameColor;
        playerScoreLabel.Color = _playerWon ? GameLayout.PlayerNameHighlightedColor : GameLayout.PlayerNameColor;
        opponentNameLabel.Color = _playerWon ? GameLayout.PlayerNameColor : GameLayout.PlayerNameHighlightedColor;
        opponentScoreLabel.Color = _playerWon ? GameLayout.PlayerNameColor : GameLayout.PlayerNameHighlightedColor;
    }
}
