/*
 * Base end-of-round score modal. Alpha and uniform scale are exposed through properties, and the
 * Show methods switch between the score title and the rounds-to title while writing the same text
 * to the front and back score labels. The timing fields are public tuning values that this code
 * only declares, and Awake sizes the collider to cover the screen.
 */
using UnityEngine;

using Melvenex;

public class EndRoundModal : BehaviourBase
{
    public float Alpha {
        get { return _alpha.Alpha; }
        set { _alpha.Alpha = value; }
    }

    public float Scale {
        get { return this.CachedTransform.localScale.x; }
        // Only x and y follow the value, z stays 1, and the getter reads x alone.
        set { this.CachedTransform.localScale = new Vector3(value, value, 1.0f); }
    }

    /// <summary>
    /// Static, so every instance shares it; it is appended after a space.
    /// </summary>
    public static string PipsScoreText = "pips";

    [HideInInspector] public bool goodGuyScored = false;

    public GameObject scoreTitle = null;

    public Label scoreText = null;
    public Label scoreBackText = null;
    public GameObject roundsToTitle = null;

    public BoxCollider2D boxCollider = null;

    private AlphaGroup _alpha = null;

    // Animation Settings
    public float durationFadeModal = .15f;
    public float delayAfterModalFadeAnimation = 0.2f;

    public float delayPerBoneRevealAnimation = .25f;
    public float durationBoneToBoardAnimation = .2f;
    public float durationBoneToDealerAnimation = .1f;

    public float durationHoldOnJustBones = .3f;
    public float durationHoldBonesScore = .5f;
    public float durationHoldWhoScored = .5f;
    public float durationHoldFinalScore = .5f;

    public float delayTimeBetweenModals = 0.08f;

    // Lifecycle Methods
    public void Awake()
    {
        _alpha = GetComponent<AlphaGroup>();

        // Twice the screen width and the full screen height; for example, a 640 by 960 screen
        // gives a 1280 by 960 collider.
        boxCollider.size = new Vector3(ScreenManager.instance.screenSize.x * 2, ScreenManager.instance.screenSize.y);
    }

    public void MoveToPosition(Vector3 pos)
    {
        this.CachedTransform.localPosition = pos;
    }

    public virtual void ShowPipScore(string text) {
        if (scoreTitle != null) {
            scoreTitle.SetActive(true);
        }

        if (roundsToTitle != null) {
            roundsToTitle.SetActive(false);
        }

        if (scoreText != null) {
            // Example: text "12" gives "12 pips" on both labels.
            scoreText.text = text + " " + PipsScoreText;
        }
        if (scoreBackText != null) {
            scoreBackText.text = text + " " + PipsScoreText;
        }
    }

    public virtual void ShowRoundsToTitle() {
        if (scoreTitle != null) {
            scoreTitle.SetActive(false);
        }
        
        if (roundsToTitle != null) {
            roundsToTitle.SetActive(true);
        }
    }

    public virtual void ShowFinalScore(int score) {
        // Example: score 1 with goodGuyScored gives "1 Point!", score 0 gives "0 Points", and 5
        // without it gives "5 Points".
        string part1 	= score.ToString() + " Point";
        string sOrEmpty = (score == 1) ? string.Empty : "s";
        
        string bang     = (goodGuyScored) ? "!" : string.Empty;
        string fullText = part1 + sOrEmpty + bang;

        if (scoreTitle != null) {
            scoreTitle.SetActive(true);
        }

        if (roundsToTitle != null) {
            roundsToTitle.SetActive(false);
        }

        if (scoreText != null) {
            scoreText.text = fullText;
        }
        if (scoreBackText != null) {
            scoreBackText.text = fullText;
        }
    }
}
