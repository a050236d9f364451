/*
 * Lets the player pick a variant, a win score and an AI difficulty for the match it is handed,
 * then starts that match according to its kind. The match's exact runtime type decides the mode:
 * CasualMultiplayerMatch and BlitzMultiplayerMatch map to their own modes, and any other type
 * counts as an AI game. The mode in turn decides which toggle groups show, how tall the panel is
 * and which start path runs. ViewWillAppear restores the saved toggle states, records the
 * untouched layout once, then sizes and labels the panel. Leaving the view or tapping start writes
 * the shown toggles back, and the toggle states are copied onto the match before the AI, Blitz or
 * Casual path opens the game or pushes the next screen.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

public class MatchSetupViewController : ViewController
{
    /// <summary>
    /// Must be set before ViewWillAppear runs, because Mode, the layout, the header and every start
    /// path read it; the screens that push this view assign it in their push callbacks.
    /// </summary>
    [HideInInspector]
    public Match match;

    public MatchSetupToggleGroup variantGroup;
    public MatchSetupToggleGroup winScoreGroup;
    public MatchSetupToggleGroup difficultyGroup;
    public Label HeaderLabel;
    public Button StartGameButton;
    public tk2dSlicedSprite BGSprite;
    public tk2dTiledSprite HRSprite;
    /// <summary>
    /// Amount the panel shrinks in Casual mode. LayoutUISizes subtracts it from the recorded
    /// background height and adds it to the Y of the divider and the start button.
    /// </summary>
    public float CasualHeightDifference;
    public float BlitzHeightDifference;

    private bool _areInitialValuesSet = false;
    private DraggableView _draggableView;
    /// <summary>
    /// Fallback baseline values only. SetInitialValues overwrites all four with the scene's values
    /// on the first appearance.
    /// </summary>
    private float _initialBGHeight = 350f;
    private float _initialBGYPosition = 176f;
    private float _initialHRYPosition = 2f;
    private float _initialStartGameButtonYPosition = 134f;

    /// <summary>
    /// Keys under which each toggle's state is kept between visits through ObscuredPrefs.
    /// </summary>
    private static string VariantKey = "GameSetupViewController.VariantKey";
    private static string WinScoreKey = "GameSetupViewController.WinScoreKey";
    private static string DifficultyKey = "GameSetupViewController.DifficultyKey";

    private enum ModeType
    {
        AI,
        Casual,
        Blitz,
    }

    /// <summary>
    /// Uses exact type equality, so a subclass of CasualMultiplayerMatch or BlitzMultiplayerMatch
    /// falls through to AI.
    /// </summary>
    private ModeType Mode
    {
        get
        {
            if (match.GetType() == typeof(CasualMultiplayerMatch))
            {
                return ModeType.Casual;
            }

            if (match.GetType() == typeof(BlitzMultiplayerMatch))
            {
                return ModeType.Blitz;
            }

            return ModeType.AI;
        }
    }

    #region Lifecycle
    /// <summary>
    /// Subscribes once per component. Changing the variant toggle relabels the win score buttons
    /// through UpdateWinScores.
    /// </summary>
    public void Awake()
    {
        _draggableView = GetComponent<DraggableView>();
        StartGameButton.OnTap += StartGame;
        variantGroup.toggle.OnToggleChanged += UpdateWinScores;
    }

    public override void ViewWillAppear()
    {
        base.ViewWillAppear();
        SetToggles();
        // SetInitialValues must run before the first Layout, because LayoutUISizes moves and
        // resizes the sprites, and capturing after it would record the shifted values as the
        // baseline.
        SetInitialValues();
        Layout();
    }

    public override void ViewDidAppear(bool fromBackButton)
    {
        base.ViewDidAppear(fromBackButton);
        // While this view is showing, the right nav bar button opens the help screen.
        SetRightNavBarButtonAction(delegate
        {
            ShowHelp();
        });
    }

    public override void ViewDidDisappear()
    {
        base.ViewDidDisappear();
        // Saves the selections even when the player backs out without starting.
        SaveToggles();
    }
    #endregion

    /// <summary>
    /// Captures the scene's baseline only on the first appearance; later layouts reuse it, so
    /// repeated appearances do not compound the shift.
    /// </summary>
    private void SetInitialValues()
    {
        if (!_areInitialValuesSet)
        {
            _areInitialValuesSet = true;
            _initialBGHeight = BGSprite.dimensions.y;
            _initialBGYPosition = BGSprite.transform.localPosition.y;
            _initialHRYPosition = HRSprite.transform.localPosition.y;
            _initialStartGameButtonYPosition = StartGameButton.CachedTransform.localPosition.y;
        }
    }

    private bool ShowVariant()
    {
        return true;
    }

    /// <summary>
    /// Blitz hides the win score group, and difficulty applies only to AI games.
    /// </summary>
    private bool ShowWinScore()
    {
        return Mode != ModeType.Blitz;
    }

    private bool ShowDifficulty()
    {
        return Mode == ModeType.AI;
    }

    private void Layout()
    {
        LayoutUISizes();
        PopulateUIData();
    }

    /// <summary>
    /// Every size and position is recomputed from the recorded baseline rather than from the
    /// current values, so running this again gives the same result. Example: with a baseline height
    /// of 350 at Y 176 and a Casual difference of 50, the background becomes 300 high at Y 201,
    /// while the divider and the button each move up by the full 50.
    /// </summary>
    private void LayoutUISizes()
    {
        Vector3 bgPosition = BGSprite.transform.localPosition;
        Vector2 bgDimensions = BGSprite.dimensions;
        Vector3 hrPosition = HRSprite.transform.localPosition;
        Vector3 startButtonPosition = StartGameButton.CachedTransform.localPosition;

        // AI mode keeps the full baseline size.
        float heightDifference = 0f;

        if (Mode == ModeType.Blitz)
        {
            heightDifference = BlitzHeightDifference;
        }
        else if (Mode == ModeType.Casual)
        {
            heightDifference = CasualHeightDifference;
        }

        BGSprite.dimensions = new Vector2(bgDimensions.x, _initialBGHeight - heightDifference);
        BGSprite.transform.localPosition = new Vector3(bgPosition.x, _initialBGYPosition + heightDifference / 2f, bgPosition.z);
        HRSprite.transform.localPosition = new Vector3(hrPosition.x, _initialHRYPosition + heightDifference, hrPosition.z);
        StartGameButton.CachedTransform.localPosition = new Vector3(startButtonPosition.x, _initialStartGameButtonYPosition + heightDifference, startButtonPosition.z);

        // The draggable content is the background height plus 48, offset against a 436-unit
        // reference. For a 300-high background the size is 348 and the offset is -(348 - 436) / 2
        // = 44.
        _draggableView.contentView.Size = new Vector2(_draggableView.contentView.Size.x, BGSprite.dimensions.y + 48f);
        _draggableView.contentView.Offset = new Vector2(0f, -(_draggableView.contentView.Size.y - 436f) / 2f);
    }

    /// <summary>
    /// Produces headers such as "Blitz Game vs. Random"; in multiplayer, the default "Classic Game"
    /// is what Casual shows.
    /// </summary>
    private void PopulateUIData()
    {
        string gameName = "Classic Game";
        string opponentName = "Opponent";

        if (Mode == ModeType.AI)
        {
            gameName = "Game";
            opponentName = "Computer";
        }
        else
        {
            if (Mode == ModeType.Blitz)
            {
                gameName = "Blitz Game";
            }

            MultiplayerMatch multiplayerMatch = match as MultiplayerMatch;

            // A random match shows "Random". A non-random match with no opponent set keeps
            // "Opponent".
            if (multiplayerMatch.isRandom)
            {
                opponentName = "Random";
            }
            else if (multiplayerMatch.Opponent != null)
            {
                opponentName = multiplayerMatch.Opponent.ShortDisplayName;
            }
        }

        variantGroup.CachedGameObject.SetActive(ShowVariant());
        winScoreGroup.CachedGameObject.SetActive(ShowWinScore());
        difficultyGroup.CachedGameObject.SetActive(ShowDifficulty());

        HeaderLabel.text = string.Format("{0} vs. {1}", gameName, opponentName);
    }

    /// <summary>
    /// Casts the toggle state straight to Match.VariantType, so it relies on each state number
    /// equalling the matching enum value. A state with no matching case leaves the three labels
    /// unchanged.
    /// </summary>
    private void UpdateWinScores(Toggle toggle, int state)
    {
        Match.VariantType variant = (Match.VariantType) state;

        switch (variant)
        {
            case Match.VariantType.Fives:
                winScoreGroup.buttons[0].Text = Match.WinScores.Fives.Low.ToString();
                winScoreGroup.buttons[1].Text = Match.WinScores.Fives.Medium.ToString();
                winScoreGroup.buttons[2].Text = Match.WinScores.Fives.High.ToString();
                break;
            case Match.VariantType.Draw:
                winScoreGroup.buttons[0].Text = Match.WinScores.Draw.Low.ToString();
                winScoreGroup.buttons[1].Text = Match.WinScores.Draw.Medium.ToString();
                winScoreGroup.buttons[2].Text = Match.WinScores.Draw.High.ToString();
                break;
            case Match.VariantType.Block:
                winScoreGroup.buttons[0].Text = Match.WinScores.Block.Low.ToString();
                winScoreGroup.buttons[1].Text = Match.WinScores.Block.Medium.ToString();
                winScoreGroup.buttons[2].Text = Match.WinScores.Block.High.ToString();
                break;
        }
    }

    /// <summary>
    /// The selections are saved and copied onto the match before any start path reads it. Only the
    /// AI path disables the button's touch, so the same match cannot be added to the saved AI list
    /// again by a second tap.
    /// </summary>
    public void StartGame(Button button)
    {
        SaveToggles();
        SetupGame();

        if (Mode == ModeType.AI)
        {
            StartAIGame();
            button.IsTouchEnabled = false;
        }
        else if (Mode == ModeType.Blitz)
        {
            StartBlitzGame();
        }
        else
        {
            StartCasualGame();
        }
    }

    /// <summary>
    /// Adds the match to the local user's AI matches and saves the list before tracking the start
    /// and opening the game.
    /// </summary>
    private void StartAIGame()
    {
        AIMatch aiMatch = match as AIMatch;
        LocalUser.Instance.AIMatches.Add(aiMatch);
        LocalUser.Instance.SaveAIMatches();

        AnalyticsManager.Instance.TrackMatchEvent(AnalyticsKey.StartMatch, aiMatch, AnalyticsKey.MatchDetailNew);

        ShowGame();
    }

    /// <summary>
    /// Guests first get a temporary identity behind the progress overlay. Only a successful reply
    /// goes on to the ad check, while a failure or a timeout ends the overlay with the matching
    /// animation.
    /// </summary>
    private void StartBlitzGame()
    {
        if (Session.Instance.IsGuest)
        {
            Successometer.Instance.Show();

            Session.Instance.CreateTemporaryIdentity(delegate(ModelResponse response)
            {
                if (response.IsSuccess)
                {
                    GotoBlitzOrShowVideoAd();

                    if (Successometer.Instance.isVisible)
                    {
                        Successometer.Instance.Hide();
                    }
                }
                else if (response.IsFail)
                {
                    if (Successometer.Instance.isVisible)
                    {
                        Successometer.Instance.FailAndHide();
                    }
                }
                else if (response.IsTimeout && Successometer.Instance.isVisible)
                {
                    Successometer.Instance.TimeoutAndHide();
                }
            });
        }
        else
        {
            GotoBlitzOrShowVideoAd();
        }
    }

    /// <summary>
    /// An ad-free session or an earned video reward goes straight to Blitz matching; otherwise the
    /// prepare-video-ad screen receives the match.
    /// </summary>
    private void GotoBlitzOrShowVideoAd()
    {
        if (Session.Instance.IsAdFree || AppController.Instance.videoRewardsManager.HasEarnedReward)
        {
            GoToBlitzMatchingView();
        }
        else
        {
            ShowVideoAd();
        }
    }

    /// <summary>
    /// The push callback hands the match to the new controller; the as cast yields null if the
    /// match is not a BlitzMultiplayerMatch.
    /// </summary>
    private void GoToBlitzMatchingView()
    {
        Push(RootView.Instance.AppNavController.BlitzMatchingViewController, delegate(ViewController vc)
        {
            BlitzMatchingViewController blitzMatchingVC = vc as BlitzMatchingViewController;

            if (blitzMatchingVC != null)
            {
                blitzMatchingVC.match = match as BlitzMultiplayerMatch;
            }
        });
    }

    private void ShowVideoAd()
    {
        Push(RootView.Instance.AppNavController.PrepareVideoAdViewController, delegate(ViewController vc)
        {
            PrepareVideoAdViewController prepVideoAdVC = vc as PrepareVideoAdViewController;

            if (prepVideoAdVC != null)
            {
                prepVideoAdVC.match = match;
            }
        });
    }

    /// <summary>
    /// With no opponent user UUID the random path runs; otherwise the match starts against the
    /// opponent already set.
    /// </summary>
    private void StartCasualGame()
    {
        MultiplayerMatch multiplayerMatch = match as MultiplayerMatch;

        if (multiplayerMatch.opponentParticipant.userUUID == null)
        {
            StartRandomCasualGame();
        }
        else
        {
            StartCasualGameWithOpponent(false);
        }
    }

    /// <summary>
    /// After a successful FetchRandom, a still-null opponent UUID starts the match as a new random
    /// game through Start. A filled-in opponent opens the game directly.
    /// </summary>
    private void StartRandomCasualGame()
    {
        MultiplayerMatch multiplayerMatch = match as MultiplayerMatch;

        Successometer.Instance.Show("Matching...");

        multiplayerMatch.FetchRandom(delegate(ModelResponse response)
        {
            if (response.IsSuccess)
            {
                if (multiplayerMatch.opponentParticipant.userUUID == null)
                {
                    StartCasualGameWithOpponent(true);
                }
                else
                {
                    ShowGame();
                }
            }
            else if (response.IsTimeout)
            {
                Successometer.Instance.TimeoutAndHide();
            }
            else
            {
                Successometer.Instance.FailAndHide();
            }
        });
    }

    /// <summary>
    /// isRandom only chooses the analytics detail key. On success ShowGame ends the overlay; on a
    /// timeout or failure the matching animation ends it.
    /// </summary>
    private void StartCasualGameWithOpponent(bool isRandom)
    {
        MultiplayerMatch multiplayerMatch = match as MultiplayerMatch;

        Successometer.Instance.Show("Starting...");

        multiplayerMatch.Start(delegate(ModelResponse response)
        {
            if (response.IsSuccess)
            {
                if (isRandom)
                {
                    AnalyticsManager.Instance.TrackMatchEvent(AnalyticsKey.StartMatch, match, AnalyticsKey.MatchDetailRandom);
                }
                else
                {
                    AnalyticsManager.Instance.TrackMatchEvent(AnalyticsKey.StartMatch, match, AnalyticsKey.MatchDetailOpponent);
                }

                ShowGame();
            }
            else if (response.IsTimeout)
            {
                Successometer.Instance.TimeoutAndHide();
            }
            else
            {
                Successometer.Instance.FailAndHide();
            }
        });
    }

    /// <summary>
    /// Hides the overlay that the start paths showed before handing the match to the game
    /// controller.
    /// </summary>
    private void ShowGame()
    {
        Successometer.Instance.Hide();
        GameController.Instance.ShowGame(match);
    }

    /// <summary>
    /// Each setter returns early for a group that this mode hides, so hidden toggles never
    /// overwrite the match's own values.
    /// </summary>
    private void SetupGame()
    {
        SetVariant();
        SetWinScore();
        SetDifficulty();
    }

    private void SetVariant()
    {
        if (!ShowVariant())
        {
            return;
        }

        // A state outside 0 to 2 leaves Variant unchanged; the same holds for the win score and
        // difficulty switches below.
        switch (variantGroup.toggle.State)
        {
            case 0:
                match.Variant = Match.VariantType.Fives;
                break;
            case 1:
                match.Variant = Match.VariantType.Draw;
                break;
            case 2:
                match.Variant = Match.VariantType.Block;
                break;
        }
    }

    public void SetWinScore()
    {
        if (!ShowWinScore())
        {
            return;
        }

        switch (winScoreGroup.toggle.State)
        {
            case 0:
                match.WinScoreLevel = Match.WinScoreLevelType.Low;
                break;
            case 1:
                match.WinScoreLevel = Match.WinScoreLevelType.Medium;
                break;
            case 2:
                match.WinScoreLevel = Match.WinScoreLevelType.High;
                break;
        }
    }

    public void SetDifficulty()
    {
        if (!ShowDifficulty())
        {
            return;
        }

        // This check is needed because any unrecognised match type counts as AI mode, even when it
        // is not an AIMatch.
        AIMatch aiMatch = match as AIMatch;

        if (aiMatch == null)
        {
            return;
        }

        switch (difficultyGroup.toggle.State)
        {
            case 0:
                aiMatch.Difficulty = AIMatch.DifficultyType.Easy;
                break;
            case 1:
                aiMatch.Difficulty = AIMatch.DifficultyType.Normal;
                break;
            case 2:
                aiMatch.Difficulty = AIMatch.DifficultyType.Hard;
                break;
        }
    }

    /// <summary>
    /// The fallbacks are state 0 (Fives) for the variant and the middle button (Medium or Normal)
    /// for the win score and the difficulty.
    /// </summary>
    private void SetToggles()
    {
        if (ShowVariant())
        {
            SetToggle(variantGroup.toggle, VariantKey, 0);
        }

        if (ShowWinScore())
        {
            SetToggle(winScoreGroup.toggle, WinScoreKey, 1);
        }

        if (ShowDifficulty())
        {
            SetToggle(difficultyGroup.toggle, DifficultyKey, 1);
        }
    }

    /// <summary>
    /// A missing key reads as -1, and any value outside the toggle's button range also falls back.
    /// For example, a saved 5 with three buttons gives the fallback.
    /// </summary>
    private void SetToggle(Toggle toggle, string prefsKey, int fallback)
    {
        int savedState = ObscuredPrefs.GetInt(prefsKey, -1);

        if (savedState >= 0 && savedState < toggle.buttons.Length)
        {
            toggle.State = savedState;
        }
        else
        {
            toggle.State = fallback;
        }
    }

    /// <summary>
    /// Only the groups shown in this mode are written, so a Blitz visit leaves the saved win score
    /// as it was.
    /// </summary>
    private void SaveToggles()
    {
        if (ShowVariant())
        {
            ObscuredPrefs.SetInt(VariantKey, variantGroup.toggle.State);
        }

        if (ShowWinScore())
        {
            ObscuredPrefs.SetInt(WinScoreKey, winScoreGroup.toggle.State);
        }

        if (ShowDifficulty())
        {
            ObscuredPrefs.SetInt(DifficultyKey, difficultyGroup.toggle.State);
        }
    }

    public void ShowHelp()
    {
        Push(RootView.Instance.AppNavController.GameSetupHelpViewController);
    }
}
