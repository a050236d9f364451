/*
 * Screen that configures a match before play. Three toggles choose the variant, win-score level
 * and AI difficulty; their states are remembered in ObscuredPrefs and written into the match when
 * the start button is tapped. Layout shrinks the background and moves the divider and start button
 * by MultiplayerHeightDifference for multiplayer matches, hides difficulty, and then resizes the
 * draggable content to fit. On start, an AI match is saved to the local user's list and shown at
 * once. A multiplayer match is first matched with a random opponent or started on the server, with
 * progress shown through Successometer.
 */
using UnityEngine;

public class GameSetupViewController : ViewController
{
	private TruncatedText _truncatedHeaderLabel;
	public UILabel HeaderLabel;

	public Toggle VariantToggle;
	public Toggle WinScoreToggle;
	public Toggle DifficultyToggle;
	public UILabel DifficultyLabel;

	public StandardButton LowWinScoreButton;
	public StandardButton MediumWinScoreButton;
	public StandardButton HighWinScoreButton;

	public Button StartGameButton;

	public tk2dSlicedSprite BGSprite;

	public tk2dTiledSprite HRSprite;
  
  /// <summary>
  /// Makes SetInitialValues capture the baseline only once, from the scene's unmodified layout,
  /// before any multiplayer offset is applied.
  /// </summary>
  private bool _areInitialValuesSet = false;

  /// <summary>
  /// These defaults only hold until SetInitialValues overwrites them with the real sprite and
  /// button values on first appearance.
  /// </summary>
  private float _initialBGHeight = 350;
  private float _initialBGYPosition = 176;

  private float _initialHRYPosition = 2;

  /// <summary>
  /// The background shrinks by this amount in multiplayer; half of it shifts the background's
  /// position, and the full amount shifts the divider and start button.
  /// </summary>
  public float MultiplayerHeightDifference;

  private float _initialSartGameButtonYPosition = 134;

  private Match _matchBeforeDisappear;

	/// <summary>
	/// ObscuredPrefs keys for the remembered toggle states.
	/// </summary>
	private static string VariantKey = "GameSetupViewController.VariantKey";
	private static string WinScoreKey = "GameSetupViewController.WinScoreKey";
	private static string DifficultyKey = "GameSetupViewController.DifficultyKey";

  /// <summary>
  /// The match being set up is handed in through matchToStart before the view appears, cleared
  /// when this view disappears and restored when it returns by the back button.
  /// </summary>
  [HideInInspector] public Match matchToStart;
  private Match Match
  {
    get
    {
      return matchToStart;
    }
    set
    {
      matchToStart = value;
    }
  }
  /// <summary>
  /// This is an exact type check, so Match must be set before this is read.
  /// </summary>
  private bool _isMultiplayer
  {
    get
    {
      if (this.Match.GetType() == typeof(MultiplayerMatch))
        return true;

      return false;
    }
  }

  private DraggableView _draggableView;
  
  public void Awake()
  {
    _truncatedHeaderLabel = HeaderLabel.GetComponent<TruncatedText>();

    _draggableView = GetComponent<DraggableView>();
  }

	public void Start()
	{
		// Changing the variant toggle relabels the three win-score buttons.
		StartGameButton.OnTap += StartGame;
		VariantToggle.OnToggleChanged += this.UpdateWinScores;
	}

	public override void ViewDidAppear(bool fromBackButton)
	{
		base.ViewDidAppear(fromBackButton);

		// Back navigation hands in no new match, so the one saved in ViewDidDisappear is reused; a
		// match handed in by the caller takes precedence.
		if (fromBackButton && this.Match == null)
			this.Match = _matchBeforeDisappear;

		SetRightNavBarButtonAction(() => this.ShowHelp());

		// Order matters here. SetToggles reads _isMultiplayer, so Match must already be set.
		// SetInitialValues must run before Layout so the baseline is taken before any offset.
		SetToggles();
    SetInitialValues();
    Layout();
	}

	public override void ViewDidDisappear()
	{
		base.ViewDidDisappear();
    _matchBeforeDisappear = this.Match;
    this.Match = null;
	}

  private void SetInitialValues()
  {
    if (!_areInitialValuesSet)
    {
      _areInitialValuesSet = true;
      // The values captured here are the single-player layout, which the else branch of Layout
      // restores.
      _initialBGHeight = BGSprite.dimensions.y;
      _initialBGYPosition = BGSprite.transform.localPosition.y;
      _initialHRYPosition = HRSprite.transform.localPosition.y;
      _initialSartGameButtonYPosition = StartGameButton.CachedTransform.localPosition.y;
    }
  }

  private void Layout()
  {
    Vector3 BGPosition = BGSprite.transform.localPosition;
    Vector2 BGDimensions = BGSprite.dimensions;
    Vector3 HRPosition = HRSprite.transform.localPosition;
    Vector3 StartGameButtonPosition = StartGameButton.CachedTransform.localPosition;

    // Example: with height 350, background Y 176 and a difference of 100, the background becomes
    // 250 tall and is raised by 50, while the divider and start button rise by 100.
    if (_isMultiplayer)
    {
      MultiplayerMatch multiplayerMatch = this.Match as MultiplayerMatch;
      // A named opponent goes through the TruncatedText wrapper; the random case writes the label
      // directly.
      if (multiplayerMatch.Opponent != null)
      {
        _truncatedHeaderLabel.Text = string.Format("Game vs. {0}", multiplayerMatch.Opponent.LongDisplayName);
      }
      else
      {
        HeaderLabel.text = "Game vs. Random";
      }

      BGSprite.dimensions = new Vector2(BGDimensions.x, _initialBGHeight - MultiplayerHeightDifference);
      BGSprite.transform.localPosition = new Vector3(BGPosition.x, _initialBGYPosition + MultiplayerHeightDifference/2, BGPosition.z);
      HRSprite.transform.localPosition = new Vector3(HRPosition.x, _initialHRYPosition + MultiplayerHeightDifference, HRPosition.z);
      StartGameButton.CachedTransform.localPosition = new Vector3(StartGameButtonPosition.x, _initialSartGameButtonYPosition + MultiplayerHeightDifference, StartGameButtonPosition.z);
      // Difficulty only applies to AI matches, so its toggle and label are hidden here and shown
      // again in the else branch.
      DifficultyToggle.CachedGameObject.SetActive(false);
      DifficultyLabel.gameObject.SetActive(false);
    }
    else
    {
      HeaderLabel.text = "Game vs. Computer";
      BGSprite.dimensions = new Vector2(BGDimensions.x, _initialBGHeight);
      BGSprite.transform.localPosition = new Vector3(BGPosition.x, _initialBGYPosition, BGPosition.z);
      HRSprite.transform.localPosition = new Vector3(HRPosition.x, _initialHRYPosition, HRPosition.z);
      StartGameButton.CachedTransform.localPosition = new Vector3(StartGameButtonPosition.x, _initialSartGameButtonYPosition, StartGameButtonPosition.z);
      DifficultyToggle.CachedGameObject.SetActive(true);
      DifficultyLabel.gameObject.SetActive(true);
    }

    // Content height is the background height plus 48, and the offset shifts it by half the
    // difference from 436. A 350 background gives size 398 and offset 19; a 250 background gives
    // 298 and 69.
    _draggableView.contentView.Size = new Vector2(_draggableView.contentView.Size.x, BGSprite.dimensions.y + 48);
    _draggableView.contentView.Offset = new Vector2(0, -(_draggableView.contentView.Size.y - 436)/2);
  }
  
	private void UpdateWinScores(Toggle toggle, int state)
	{
    // The toggle state is cast straight to VariantType, unlike SetVariant's explicit mapping (0
    // Fives, 1 Draw, 2 Block). Any other value leaves the labels unchanged.
    Match.VariantType variant = (Match.VariantType)state;
		switch(variant) {
		case Match.VariantType.Fives:
        LowWinScoreButton.Text = Match.WinScores.Fives.Low.ToString();
        MediumWinScoreButton.Text = Match.WinScores.Fives.Medium.ToString();
        HighWinScoreButton.Text = Match.WinScores.Fives.High.ToString();
			break;
		case Match.VariantType.Draw:
        LowWinScoreButton.Text = Match.WinScores.Draw.Low.ToString();
        MediumWinScoreButton.Text = Match.WinScores.Draw.Medium.ToString();
        HighWinScoreButton.Text = Match.WinScores.Draw.High.ToString();
			break;
		case Match.VariantType.Block:
        LowWinScoreButton.Text = Match.WinScores.Block.Low.ToString();
        MediumWinScoreButton.Text = Match.WinScores.Block.Medium.ToString();
        HighWinScoreButton.Text = Match.WinScores.Block.High.ToString();
			break;
		}
	}

	public void StartGame(Button button)
	{
		// Preferences are saved first; the three setters then copy the toggle states into Match
		// before either start path reads it.
		SaveToggles();
		SetVariant();
		SetWinScore();
		SetDifficulty();
    if (_isMultiplayer)
    {
      StartMultiplayerGame();
    }
    else
    {
      // AI matches are stored and saved locally and need no server round trip before they are
      // shown.
      LocalUser.Instance.AIMatches.Add(this.Match as AIMatch);
      LocalUser.Instance.SaveAIMatches();
      
      ShowGame();
    }
	}

  private void StartMultiplayerGame()
  {
    MultiplayerMatch multiplayerMatch = this.Match as MultiplayerMatch;
    // A missing opponent UUID means a random opponent is wanted, so the server is asked for one
    // first.
    if (multiplayerMatch.opponentParticipant.userUUID == null) {
      
      Successometer.Instance.Show("Matching...");
      
      multiplayerMatch.FetchRandom(delegate(ModelResponse networkStatus)
                                   {
        // Timeouts and other failures end the progress indicator with distinct outcomes, and the
        // game is not shown.
        if (networkStatus.IsSuccess) {
          if ( multiplayerMatch.opponentParticipant.userUUID == null) {
          // still no match, create a normal match with a nil opponent
            this.StartNewMultiplayerGame();
        } else {
          // A found opponent means the fetched match is shown directly, with no separate Start
          // call.
          this.ShowGame();
        }
      } else {
        if (networkStatus.IsTimeout) {
          Successometer.Instance.TimeoutAndHide();
        } else {
          Successometer.Instance.FailAndHide();
        }
      }
      
      });
      
    } else {
      this.StartNewMultiplayerGame();
    }

  }
  
  /// <summary>
  /// Used both for a chosen opponent and when random matching found none. It starts the match on
  /// the server and shows the game only on success.
  /// </summary>
  private void StartNewMultiplayerGame()
  {
    MultiplayerMatch multiplayerMatch = this.Match as MultiplayerMatch;
    Successometer.Instance.Show("Starting...");

    multiplayerMatch.Start(delegate(ModelResponse networkStatus)
                        {
      if (networkStatus.IsSuccess) {
        this.ShowGame();
      } else {
        if (networkStatus.IsTimeout) {
          Successometer.Instance.TimeoutAndHide();
        } else {
          Successometer.Instance.FailAndHide();
        }
      }
    });
  }
  
  private void ShowGame()
  {
    // Hides the indicator shown by the multiplayer paths; the AI path also calls it, without an
    // earlier Show.
    Successometer.Instance.Hide();
    GameController.Instance.ShowGame(this.Match);
  }

	private void SetVariant()
	{
		// Toggle states outside 0 to 2 leave the match's current value untouched; the win-score
		// and difficulty setters behave the same way.
		switch(VariantToggle.State) {
		case 0:
			this.Match.Variant = Match.VariantType.Fives;
			break;
		case 1:
			this.Match.Variant = Match.VariantType.Draw;
			break;
		case 2:
			this.Match.Variant = Match.VariantType.Block;
			break;
		}
	}

	public void SetWinScore()
	{
		switch(WinScoreToggle.State) {
		case 0:
			this.Match.WinScoreLevel = Match.WinScoreLevelType.Low;
			break;
		case 1:
		  this.Match.WinScoreLevel = Match.WinScoreLevelType.Medium;
			break;
		case 2:
		  this.Match.WinScoreLevel = Match.WinScoreLevelType.High;
			break;
		}
	}

  public void SetDifficulty()
  {
    // Multiplayer matches have no difficulty, and the cast below also skips any match that is not
    // an AIMatch.
    if (_isMultiplayer)
      return;

    AIMatch match = this.Match as AIMatch;
    if (match == null)
      return;

    switch(DifficultyToggle.State) {
    case 0:
      match.Difficulty = AIMatch.DifficultyType.Easy;
      break;
    case 1:
      match.Difficulty = AIMatch.DifficultyType.Normal;
      break;
    case 2:
      match.Difficulty = AIMatch.DifficultyType.Hard;
      break;
    }
  }
	
	public void ShowHelp()
	{
		this.Push(RootView.Instance.AppNavController.GameSetupHelpViewController);
	}

	private void SetToggles()
	{
		this.SetToggle(VariantToggle, VariantKey, 0);
		// These are the fallbacks for first use or a bad stored value: the first variant, the
		// second win score and the second difficulty.
		this.SetToggle(WinScoreToggle, WinScoreKey, 1);

    if (!_isMultiplayer)
    {
      this.SetToggle(DifficultyToggle, DifficultyKey, 1);
    }
	}

	private void SetToggle(Toggle toggle, string prefsKey, int fallback)
	{
		// -1 marks a missing key. The range check rejects it in the same way as a stored index
		// beyond the toggle's button count.
		var state =  CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetInt(prefsKey, -1);
		
		if (state >= 0 && state < toggle.buttons.Length) {
			toggle.State = state;
		} else {
			toggle.State = fallback;
		}
	}

	private void SaveToggles()
	{
		CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetInt(VariantKey, VariantToggle.State);
		CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetInt(WinScoreKey, WinScoreToggle.State);
    // In multiplayer the stored difficulty is left unchanged, since that toggle is hidden.
    if (!_isMultiplayer)
    {
      CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetInt(DifficultyKey, DifficultyToggle.State);
    }
	}



}
