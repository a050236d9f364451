using UnityEngine;
using System;
using System.Collections.Generic;
using Melvenex;
using System.Linq;

public class GameView : MonoBehaviour {


	public const string SetTouchableBoneViewsNotification = "SetTouchableBoneViewsNotification";

	public BoardView BoardView;
	
	// Board Frame:
	public GameObject boardFrame;
	public GameObject boardFrameForBlock;
	public GameObject boardTopFrameForBlock;
	private tk2dSlicedSprite _boardFrameSprite;

	// Boneyard:
	public GameObject Boneyard;
	[HideInInspector]
	public Transform BoneyardTransform;
	
	// Hands:
	public PlayerHand playerHand;
	public Transform OpponentHandTrans;

	// Arrow:
	public GameObject ArrowGO;
	private Transform _arrowTrans;

	// Glow:
	public GameObject GlowGO;
	public tk2dBaseSprite GlowSprite;
	private Transform _glowTrans;

	// Blitz Mode HUD Items:
	public BlitzTimers blitzTimersViewController;

    // Juice:
    public Transform DefaultBoneParent;
    public JuiceBox juiceBox;
    
    // Turn:
	public Countdown countdown;
	public DoubleLabel blitzGoDoubleLabel;
	
	// Modals:
	public DominoModal dominoModal;
	public LockedRoundModal lockedRoundModal;
	public AIGameOverModal aiGameOverModal;
	public CasualGameOverModal casualGameOverModal;
	public BlitzGameOverModal blitzGameOverModal;
	public TutorialGameOverModal tutorialGameOverModal;
	
	private bool _isBlitzMode;
	
	// Boneyard Count HUD):
	public GameObject boneyardStatus;
	public Label boneyardCountText;

	// Nav Bar:
	public GameObject gameMenuButtonGO;
	public GameObject navBarChatButtonGO;
	public NumberedBadge navBarChatBadge; // Inside p_btn_navBarChat.

	// Board Count HUD (below the timer for Casual and AI Game):
	public GameObject boardCount;
	public Label boardCountText;

	// Burger Menu Button (Inside Preview Tray in Block Game):
	public GameObject BurgerMenuButton;
	
	// Scores and Player Names:
	public Label PlayerNameText;
	public Label OpponentNameText;
	public Label PlayerScoreText;
	public Label OpponentScoreText;
	public Transform BulletPoint;

	public Label AnimatingScore;
	private Vector3 _animatingScoreDefaultSize;
	
	private Vector3 _scorePositionWithChat;
	private Vector3 _scorePositionWithoutChat;
	private Vector3 _scorePositionWithoutGameMenu;
	public Transform scoresTrans;
	private Transform _playerNameTrans;
	private Transform _opponentNameTrans;
	private Transform _animatingScoreTrans;
	private GameObject _animatingScoreGO;
	
	// Next Game CTA:
	public MatchTypeView matchTypeView;
	public CTAViewManager ctaViewManager;
	
	// Conclusion message:
	public EndOfGameMessage endOfGameMessage;

	// Config variables:
	[HideInInspector]
	public Match.VariantType MatchVariant;
	[HideInInspector]
	public int MatchWinScore;

	// Max # of nub bins:
	[HideInInspector]
	public List<GameObject> BadGuyHandBoneNubbins;
	
	// Score Fonts:
	public Font RegularTextFont;
	public Font BoldTextFont;
	
	private GoTweenChain _arrowAnimation;
	private GoTween _cachedFeltTween;
	private RemoteConfigService _remoteConfigService;
	
	private bool _isLayoutSetup;
	
	// Getters -------------------------------------
	
	public GameOverModal gameOverModal {
        get {
            // Blitz takes priority over the game type, so a blitz tutorial or AI game still shows
            // the blitz modal.
            if (_isBlitzMode) {
                return blitzGameOverModal;
            } else if (GameController.Instance.game is TutorialGame) {
                return tutorialGameOverModal;
            } else if (GameController.Instance.game is AIGame) {
                return aiGameOverModal;
            } else {
				return casualGameOverModal;
			}
        }
	}

	// Instantiation -------------------------------
	
	public void Awake()
	{
		InstantiateOpponentBones();
		_remoteConfigService = RemoteConfigService.Instance;
		
		// Cache transforms:
		_playerNameTrans = PlayerNameText.transform;
		_opponentNameTrans = OpponentNameText.transform;
		_animatingScoreTrans = AnimatingScore.transform;

		_animatingScoreGO = AnimatingScore.gameObject;
		_animatingScoreDefaultSize = _animatingScoreTrans.localScale;

		_boardFrameSprite = boardFrame.GetComponent<tk2dSlicedSprite>();

		// Cache transforms:
		_arrowTrans = ArrowGO.transform;
		_glowTrans = GlowGO.transform;
		BoneyardTransform = Boneyard.transform;
		
		endOfGameMessage = new EndOfGameMessage();
	}
	
	// Setup -------------------------------
	
	public void SetupLayout()
	{
		// Only need to setup the layout once.
        if (_isLayoutSetup) return;
        _isLayoutSetup = true;
        
		SetupNextGameLayout();

		// Calculate and center the board anchor to the board frame:
		Vector3 boardTrans = BoardView.CachedTransform.position;
		BoardView.Anchor = new Vector2(boardTrans.x,boardTrans.y);
		GameLayout.BoardCenter = BoardView.Anchor;
		
		// All the static layout calculations based on the anchor.
		GameLayout.BoardSize = BoardView.DraggableView.constraintSize;
		GameLayout.Setup();
		
		// Lock in resizing for the board zoom:
		BoardView.Zoomable.MinScale = GameLayout.BoardMinZoom;
		BoardView.Zoomable.MaxScale = GameLayout.BoardMaxZoom;
		
		// Lock in the Boneyard Hidden Pos:
		BoneyardTransform.localPosition = GameLayout.BoneyardHiddenPos;
		Boneyard.SetActive(false);
		// Layout the DefaultBoneParent:
		DefaultBoneParent.localPosition = GameLayout.DefaultBonePos;

		_scorePositionWithChat = scoresTrans.localPosition;
		// The score offsets are measured from the starting position, which must be the with-chat
		// layout for these shifts to line up.
		_scorePositionWithoutChat = scoresTrans.localPosition + new Vector3(50f, 0, 0);
		_scorePositionWithoutGameMenu = scoresTrans.localPosition + new Vector3(96f, 0, 0);
	}

	public void SetupNextGameLayout()
	{
		// Set the CTA Height in the global GameLayout:
		GameLayout.NextGameCTAHeight = ctaViewManager.NextGameCTAHeight;
		// The ad height is written only when native ads are enabled; otherwise it keeps its
		// earlier value.
		if (AdsManager.Instance.AreNativeAdsEnabled) {
			GameLayout.NextGameAdHeight = ctaViewManager.NextGameAdHeight;
		}
		GameLayout.SetupNextGame();
	}

	// Layout & View Helpers -------------------------------

	public void LayoutForGameType(Match match)
	{
		bool isTutorial = match is TutorialMatch;
		bool isAIGame = match is AIMatch;

		// Layout the top navigation bar.
	    if (isTutorial) {
	        LayoutNavBarForTutorial();
	    } else if (isAIGame) {
	        LayoutNavBarForAI();
	    } else {
	        LayoutNavBarForCasual();
	    }

	    // Set the correct board and board frame for the variant.
	    LayoutBoardAndFrame();
	}

	private void LayoutNavBarForTutorial()
	{
	    navBarChatButtonGO.SetActive(false);
	    gameMenuButtonGO.SetActive(false);
	    scoresTrans.localPosition = _scorePositionWithoutGameMenu;
	}

	private void LayoutNavBarForAI()
	{
	    navBarChatButtonGO.SetActive(false);
	    gameMenuButtonGO.SetActive(true);
	    scoresTrans.localPosition = _scorePositionWithoutChat;
	}

	private void LayoutNavBarForCasual()
	{
	    navBarChatButtonGO.SetActive(true);
	    gameMenuButtonGO.SetActive(true);
	    scoresTrans.localPosition = _scorePositionWithChat;
	}

	private void LayoutBoardAndFrame()
	{
		if (MatchVariant == Match.VariantType.Block) {
			SetBoardAndFrameForBlockVariant();
		} else {
			SetBoardAndFrameForNonBlockVariants();
		}
		
		// Set up the Next Match modal:
		string typeOfMatchString = Match.StringForVariant(MatchVariant).ToLower();
		string winScoreString = MatchWinScore.ToString();
		
		matchTypeView.SetupWithMatchTypeAndWinScore(typeOfMatchString, winScoreString);
	}

	private void SetBoardAndFrameForBlockVariant()
	{
		boardCount.SetActive(false);
		boneyardStatus.SetActive(false);
	    boardFrame.SetActive(false);
	    boardFrameForBlock.SetActive(true);
		boardTopFrameForBlock.SetActive(true);
	}

	private void SetBoardAndFrameForNonBlockVariants()
	{
		// Variant specific modifications:
		if (MatchVariant == Match.VariantType.Fives) {
			SetBoardAndFrameForFivesVariant();
		} else if (MatchVariant == Match.VariantType.Draw) {
			SetBoardAndFrameForDrawVariant();
		}

		SetCorrectFrameForVariant();
	}

	private void SetBoardAndFrameForFivesVariant()
	{
		SetGeneralBoardAndFrameForNonBlockVariants();
	    
		boardCount.SetActive(true);
		boneyardStatus.SetActive(true);
	}

	private void SetBoardAndFrameForDrawVariant()
	{
		SetGeneralBoardAndFrameForNonBlockVariants();
		
	    boardCount.SetActive(false);
		boneyardStatus.SetActive(true);
	}

	private void SetGeneralBoardAndFrameForNonBlockVariants()
	{
		boardCount.SetActive(true);
		boardFrame.SetActive(true);
	    boardFrameForBlock.SetActive(false);
		boardTopFrameForBlock.SetActive(false);
	}

	private void SetCorrectFrameForVariant()
	{
		string spriteName = string.Format("boardFrame-{0}", Match.StringForVariant(MatchVariant).ToLower());
		_boardFrameSprite.spriteName = spriteName;
	}

	// Timer -------------------------------
	
	public void ToggleBlitzModeObjects(bool on)
	{
		_isBlitzMode = on;
		
		if (on) {
			SetDefaultsForTimer();
			matchTypeView.IsBlitzMode = true;
		} else {
			HideTimer();
			matchTypeView.IsBlitzMode = false;
		}
	}
	
	private void SetDefaultsForTimer()
	{
		blitzTimersViewController.maxTime = (int)_remoteConfigService.Config.BlitzTimePerTurn;
	}

	public void StartTimer(bool isPlayer, float seconds, int maxTime, float postTimePadding)
	{
		blitzTimersViewController.StartATurn(isPlayer, seconds, maxTime, postTimePadding);
	}	
	
	public void StopTimer()
	{
		blitzTimersViewController.StopAnimation();
	}
	
	public void HideTimer()
	{
		blitzTimersViewController.Reset();
	}

	// Nav Bar (Chat) -------------------------------
	
	public void SetChatMuted(bool isMuted)
	{
		Button chatButton = navBarChatButtonGO.GetComponent<Button>();
		
		if (chatButton != null) {
			chatButton.State = (isMuted) ? Button.StateType.ToggledOn : Button.StateType.Normal;
		}
		
		navBarChatBadge.IsHidden = isMuted;
	}

	public void SetChatBadgeCount(int count)
	{
		navBarChatBadge.Number = count;
	}

	// Clear Game -------------------------------

	public void ClearGame(GameData gameData)
	{
		NotificationCenter.Instance.PostNotification(NotificationType.ClearGameExceptBoard, gameData);
		
		HideBoneyard();
		matchTypeView.Remove();
	}

	public void ClearGameImmediately()
	{
		ClearGameOperation clearOp = new ClearGameOperation(null, this);
		clearOp.ClearAllBonesAndNubbins();
		
		ResetHUDOperation.LayoutFlags flags = ResetHUDOperation.LayoutFlags.All;
		ResetHUDOperation resetHudOp = new ResetHUDOperation(null, this, flags, false);
		resetHudOp.Do();
		
		HideBoneyard();
		matchTypeView.Remove();
	}

	// Undealt Bones -------------------------------

	public void InstantiateOpponentBones()
	{
		BadGuyHandBoneNubbins = new List<GameObject>();
		
		string prefix = "OpponentBone-";
		// Looks up OpponentBone-1 to OpponentBone-21 by name; a missing object throws here, and
		// list index 0 holds OpponentBone-1.
		for (var i = 1; i < 22; i++) {
			GameObject currentObj = GameObject.Find(prefix + i);
			currentObj.SetActive(false);
			BadGuyHandBoneNubbins.Add(currentObj);
		}
	}

	public Vector3 PositionForBadGuyBoneNubbin(int index)
	{
		// Default to the first guy:
		Vector3 foundPosition = BadGuyHandBoneNubbins[0].transform.localPosition;
		
		// But if it is valid, use the real thing:
		if (index >= 0 && index < BadGuyHandBoneNubbins.Count) {
			foundPosition = BadGuyHandBoneNubbins[index].transform.localPosition;
		}
		
		// Offset it down by 20px because the bone view moves from 0 to -10.
		foundPosition.y -= 20;
		return foundPosition;
	}
	
	// Boneyard -------------------------------
	
	public static Vector3 PositionForBoneyardBoneView(int index)
	{
		// The boneyard holds at most 14 views in two rows of seven; any other index logs and
		// returns the origin.
		if (index < 0 || index > 13) {
			Debug.Log("PositionForBoneyardBoneView: index out of bounds - " + index);
			return Vector3.zero;
		}
		
		// It doesn't matter if we use the top or bottom row, the X coordinates are the same -- same number across, but offset several points.
		float boneDimensions = GameLayout.ScaledBoneWidth(GameLayout.BoneViewScale.Boneyard);
		
		// index % 7 gives the column, so indexes 0 and 7 share an x position.
		float x = GameLayout.BoneyardBoneViewStartX + (boneDimensions / 2) + ((index % 7) * (boneDimensions + GameLayout.BoneyardBoneViewSpacing));
		
		float y = 0;
		if (index < 7) {
			// First row:
			y = GameLayout.BoneyardBoneViewStartY + (boneDimensions * 3) + GameLayout.BoneyardBoneViewSpacing;
		} else {
			// Second row:
			y = GameLayout.BoneyardBoneViewStartY + boneDimensions;
		}
		
		return new Vector3(x, y, 0);
	}

	public void HideBoneyard()
	{
		BoneyardTransform.localPosition = GameLayout.BoneyardHiddenPos;
		Boneyard.SetActive(false);
	}
	
	// General Board Methods -------------------------------

    public void LayoutBoardForGameData(GameData gameData)
    {
		// An empty spinner means nothing has been played, so the layout is skipped.
		if (gameData.Board.Spinner.IsEmptySpinner) return; // Blank board, no layout necessary.

        // We're going to do a pretty exhaustive check to give us the perfect
        // starting amount of space for a given game on a given board.
        // We're going to atempt to place (or fail to place) all the bones we have, and
        // on failure to place, just adjust to a bigger starting size.
        int[] highestMaxes = new int[GameData.NumberBranches];
        int[] highestMins = new int[GameData.NumberBranches];
        int[] mainMaxes = new int[GameData.NumberBranches];
        int[] mainMins = new int[GameData.NumberBranches];
        int[] sideMaxes = new int[GameData.NumberBranches];
        int[] sideMins = new int[GameData.NumberBranches];
        // Initial calculation of min and max values for three types
        // of turn directions:
        // Main Turn - Turns falling to our right (When going up).
        // Side Turn - Turns falling to our left (When going up).
        // Mins - The minimum amount of space (in bones) that any given
        // line can require given this Main/Side turn combination
        // Maxes - The actual max required. This can be lower than the min
        // if the branch hasn't even gotten that far yet.
        gameData.Board.ForEachBranch((branch, branchSide) => {
            // Length counts half-bone units: a double adds one and any other bone adds two, so
            // three plain bones and one double give 7.
            int length = LengthForBranch(branch);
            int index = (int)branchSide;
            // These numbers are figured out by plotting out number of bones on
            // the branch and figuring out how many of each type we could have without
            // triggering any other turns (miss-turns). This gives us two different
            // min values for the four different main/side turn combos.
            if (length < 14) {
                mainMins[index] = 5;
            } else if (length < 43) {
                // Worked number: a branch of length 30 gives 5 + (30 - 22) / 3 = 7 with integer
                // division; lengths 14 to 21 give a negative quotient that rounds toward zero, so
                // the result stays at 4 or 5.
                mainMins[index] = 5 + (length - 22) / 3;
            } else {
                mainMins[index] = 12;
            }
            if (length < 3) {
                mainMaxes[index] = 0;
            } else if (length < 14) {
                mainMaxes[index] = length;
            } else {
                mainMaxes[index] = 12;
            }
            if (length < 14) {
                sideMins[index] = 0;
            }else if (length < 22) {
                // Worked number: length 20 gives (20 - 16) / 2 = 2; lengths 14 and 15 give 0 from
                // integer division toward zero.
                sideMins[index] = 0 + (length - 16) / 2;
            }else if (length < 49) {
                sideMins[index] = 3 + (length - 22) / 3;
            }else {
                sideMins[index] = 12;
            }
            if (length < 6) {
                sideMaxes[index] = 0;
            } else if (length < 18) {
                sideMaxes[index] = length - 5;
            } else {
                sideMaxes[index] = 12;
            }
        });
        gameData.Board.ForEachBranch((branch, branchSide) => {
            int index = (int)branchSide;
            // The side-turn partner of each branch is the next branch clockwise, wrapping from
            // West back to index 0, so North pairs with East and West pairs with North.
            int sideIndex = index + 1;
            if (sideIndex > (int)BranchSide.West) {
                sideIndex = 0;
            }
            // Here we decide which turn becomes the max we'll allow for
            // each direction. Main for this direction is Side for the
            // other. That tells us how far it curls around us.
            highestMaxes[index] = (mainMaxes[index] > sideMaxes[sideIndex])
                                    ? mainMaxes[index]
                                    : sideMaxes[sideIndex];
            highestMins[index] = (mainMins[index] > sideMins[sideIndex])
                                    ? mainMins[index]
                                    : sideMins[sideIndex];
            // Add one, because the min is really one out from the last bone on the branch
            highestMins[index]++;
            highestMaxes[index]++;
        });
        // Once we know the major directions, we now balance the major directions. This
        // make things look a lot nicer when you have a big, but uneven board.
        BranchFloat limits;
		limits.n = highestMins[(int)BranchSide.North];
		limits.e = highestMins[(int)BranchSide.East];
		limits.s = highestMins[(int)BranchSide.South];
		limits.w = highestMins[(int)BranchSide.West];
        // We balance horizontally and vertically separately, so figure out respective totals.
        float horizLimit = limits.e + limits.w;
        float vertLimit = limits.n + limits.s;
        float toSplit = 0f;
        // The shorter axis is stretched to match the longer one, shared in proportion to its two
        // sides; e.g. n=8, s=6, e=4, w=3 gives toSplit=7, so w becomes 6 and e becomes 8. A zero
        // total on the shorter axis would divide by zero, but every limit is at least 1 after the
        // increment above.
        if (vertLimit > horizLimit) {
            // Our board is tall, we need to spread this disperancy out between e and w.
            toSplit = vertLimit - horizLimit;
            limits.w += toSplit * (limits.w / horizLimit);
            limits.e += toSplit * (limits.e / horizLimit);
        } else {
            // Our board is wide, we need to spread this disperancy out bwtween n and s.
            toSplit = horizLimit - vertLimit;
            limits.n += toSplit * (limits.n / vertLimit);
            limits.s += toSplit * (limits.s / vertLimit);
        }
        // Now that everything is laid out, we try to perform the actual
        // layout. If it fails, we increase the allowed size a tiny bit
        // and try again. This could lead to removing some more bones if
        // we just happen to fail in some odd configuration.
        // 20 is the max number we'll go.
        BranchSide errorBranch = BranchSide.None;
        int numAttempts = 0;
        int maxAttempts = 20;
        // Each failed attempt widens one limit by one bone on the failing branch or its neighbour,
        // capped by highestMaxes; the loop stops once numAttempts passes maxAttempts, so up to 22
        // layout tries run and the last tried limits are left in the test positions even if none
        // fit.
        while (!TryLayoutForLimits(limits, ref errorBranch, gameData)) {
            if (numAttempts > maxAttempts) {
                break;
            }
            switch (errorBranch) {
            case BranchSide.North:
                // Even attempts grow the failing branch itself and odd attempts grow the
                // neighbouring branch it curls into, so the board widens in both directions the
                // branch can reach.
                if (numAttempts % 2 == 0 && limits.n < highestMaxes[0]) {
                    limits.n++;
                } else if (limits.w < highestMaxes[3]) {
                    limits.w++;
                }
                break;
            case BranchSide.East:
                if (numAttempts % 2 == 0 && limits.e < highestMaxes[1]) {
                    limits.e++;
                } else if (limits.n < highestMaxes[0]) {
                    limits.n++;
                }
                break;
            case BranchSide.South:
                if (numAttempts % 2 == 0 && limits.s < highestMaxes[2]) {
                    limits.s++;
                } else if (limits.e < highestMaxes[1]) {
                    limits.e++;
                }
                break;
            case BranchSide.West:
                if (numAttempts % 2 == 0 && limits.w < highestMaxes[3]) {
                    limits.w++;
                } else if (limits.s < highestMaxes[2]) {
                    limits.s++;
                }
                break;
            default:
                break;
            }
            numAttempts++;
        }
    }

    public bool TryLayoutForLimits(BranchFloat limits, ref BranchSide errorBranch, GameData gameData)
    {
        bool success = true;
        BranchSide tempErrorBranch = BranchSide.None;
        // Start by doing an initial layout for the Spinner.
        BoneView spinnerView = BoneViews.instance.BoneViewForBone(gameData.Board.Spinner);
        spinnerView.LayoutTestPosition = BoardView.Center;
        // We use topUp, because it feels right for the spinner. It really doesn't 
        // matter, though.
        if (gameData.Board.Spinner.IsDouble) {
            spinnerView.LayoutTestOrientation = Orientation.TopUp;
        } else {
            spinnerView.LayoutTestOrientation = Orientation.TopRight;
        }
        // Now we loop over all the other bones in the branches.
        gameData.Board.ForEachBranch((branch, branchSide) => {
            // The branch side is cast straight to a direction, so BranchSide and DominoDirection
            // must keep the same order with North as Up, East as Right, South as Down and West as
            // Left.
            DominoDirection direction = (DominoDirection)branchSide;
            Bone previousBone = gameData.Board.Spinner;
            // For a non-double spinner North and South start from 0, so the first bone there
            // matches neither end and OrientationForBone falls back to the direction.
            int previousValue = 0;
            if (gameData.Board.Spinner.IsDouble) {
                previousValue = gameData.Board.Spinner.DoubleValue;
            } else {
                if (branchSide == BranchSide.East) {
                    previousValue = gameData.Board.Spinner.TopValue;
                } else if (branchSide == BranchSide.West) {
                    previousValue = gameData.Board.Spinner.BottomValue;
                }
            }
            int numberTurns = 0;
            bool brokeInner = false;
            for(int i = 0; i < branch.Count; i++) {
                Bone bone = branch[i];
                BoneView boneView = BoneViews.instance.BoneViewForBone(bone);

                // Skip layout for this bone, if we just broke it above, because we
                // have already laid it out:
                bool layout = !(brokeInner);
                brokeInner = false;

                // Lay it out, so we have a starting point:
                boneView.LayoutTestPosition = PositionForBone(bone, previousBone, direction, branchSide, gameData);
                boneView.LayoutTestOrientation = OrientationForBone(bone, previousValue, direction);
                // Turning changes the direction for every later bone on this branch, and each turn
                // counts toward the five-turn cap in BoneOutOfBounds.
                if (layout && BoneOutOfBounds(bone, branchSide, limits, numberTurns)) {
                    TurnBone(bone, previousBone, direction, branchSide, limits, numberTurns);
                    direction = LeftTurn(direction);
                    boneView.LayoutTestOrientation = OrientationForBone(bone, previousValue, direction);
                    brokeInner = true;
                    numberTurns++;
                } else if (layout && i < branch.Count - 1) {
                    // Look forward and see if the next bone is going to break out of a bound.
                    // If it is, turn it, because it is smaller:
                    Bone nextBone = branch[i+1];
                    BoneView nextBoneView = BoneViews.instance.BoneViewForBone(nextBone);
                    nextBoneView.LayoutTestPosition = PositionForBone(nextBone, bone, direction, branchSide, gameData);
                    // The next bone is tried turned first; only when turning it still leaves it
                    // out of bounds is the current bone turned instead.
                    if (BoneOutOfBounds(nextBone, branchSide, limits, numberTurns)) {
                        // We've turned this bone, check to see if that cleared the issue, if not, turn back,
                        // and the current bone is  what needs to adapt:
                        TurnBone(nextBone, bone, direction, branchSide, limits, numberTurns);
                        if (BoneOutOfBounds(nextBone, branchSide, limits, numberTurns)) {
                            // Same as above, move previous bone:
                            TurnBone(bone, previousBone, direction, branchSide, limits, numberTurns);
                            direction = LeftTurn(direction);
                            boneView.LayoutTestOrientation = OrientationForBone(bone, previousValue, direction);
                            brokeInner = true;
                            numberTurns++;
                        }
                    }
                }
                // Any bone still out of bounds fails the whole attempt, and the last failing
                // branch in ForEachBranch order is the one reported back.
                if (BoneOutOfBounds(bone, branchSide, limits, numberTurns)) {
                    tempErrorBranch = branchSide;
                    success = false;
                }
                // Adjust previous stuff for next bone:
                previousBone = bone;
                if (bone.IsDouble) {
                    previousValue = bone.DoubleValue;
                } else {
                    // The value left exposed is the end not matched to the previous value, which
                    // then decides the orientation of the following bone.
                    if (bone.TopValue == previousValue) {
                        previousValue = bone.BottomValue;
                    } else {
                        previousValue = bone.TopValue;
                    }
                }
            }
        });
        errorBranch = tempErrorBranch;
        return success;
    }

    public Vector2 PositionForBone(Bone bone, Bone previousBone, DominoDirection direction, BranchSide branchSide, GameData gameData)
    {
        BoneView previousBoneView = BoneViews.instance.BoneViewForBone(previousBone);
        // Positions are different based on if the two bones have doubles or not:
        if (!bone.IsDouble && !previousBone.IsDouble ||
            (previousBone == gameData.Board.Spinner &&
            gameData.Board.Spinner.IsDouble &&
            (branchSide == BranchSide.North || branchSide == BranchSide.South))) {
            return previousBoneView.LayoutTestPosition +
                VectorForDirection(direction) *
                GameLayout.BoneViewWidth *
                2;
        } else if (!bone.IsDouble && previousBone.IsDouble ||
            (bone.IsDouble && !previousBone.IsDouble)) {
            return previousBoneView.LayoutTestPosition +
                VectorForDirection(direction) *
                GameLayout.BoneViewWidth *
                1.5f;
        }
        // Two doubles side by side match neither case and land at the origin.
        return Vector2.zero;    
    }

    public void TurnBone(Bone bone, Bone previousBone, DominoDirection direction, BranchSide branchSide, BranchFloat limits, int numberTurns)
    {
        // Positions are different based on if the two bones have doubles or not:
        BoneView boneView = BoneViews.instance.BoneViewForBone(bone);
        BoneView previousBoneView = BoneViews.instance.BoneViewForBone(previousBone);
        Vector2 previousDirectionVector = VectorForDirection(direction);
        Vector2 leftDirectionVector = VectorForDirection(LeftTurn(direction));
        if (!bone.IsDouble && !previousBone.IsDouble) {
            // A plain bone turning off a plain bone first tries one and a half widths ahead and
            // half a width to the left; if that is out of bounds it tries half a width ahead and
            // one and a half to the left.
            boneView.LayoutTestPosition = previousBoneView.LayoutTestPosition +
                (previousDirectionVector *
                GameLayout.BoneViewWidth *
                1.5f);
            boneView.LayoutTestPosition = boneView.LayoutTestPosition +
                (leftDirectionVector *
                GameLayout.BoneViewWidth *
                .5f);
            if (BoneOutOfBounds(bone, branchSide, limits, numberTurns)) {
                boneView.LayoutTestPosition = previousBoneView.LayoutTestPosition +
                    (previousDirectionVector *
                    GameLayout.BoneViewWidth *
                    .5f);
                boneView.LayoutTestPosition = boneView.LayoutTestPosition +
                    (leftDirectionVector *
                    GameLayout.BoneViewWidth *
                    1.5f);
            }
        } else if (!bone.IsDouble && previousBone.IsDouble) {
            boneView.LayoutTestPosition = previousBoneView.LayoutTestPosition +
                (leftDirectionVector *
                GameLayout.BoneViewWidth *
                // Same as default:
                2);
        } else if (bone.IsDouble && !previousBone.IsDouble) {
            boneView.LayoutTestPosition = previousBoneView.LayoutTestPosition +
                (previousDirectionVector *
                GameLayout.BoneViewWidth *
                .5f);
            boneView.LayoutTestPosition = boneView.LayoutTestPosition +
                (leftDirectionVector *
                GameLayout.BoneViewWidth *
                1f);
        } else {
            if (!Assert.IsTrue(false)) {
                Debug.LogWarning("another bad domino combino");                    
            }
        }
    }

    public bool BoneOutOfBounds(Bone bone, BranchSide branchSide, BranchFloat limits, int numberTurns)
    {
        BoneView boneView = BoneViews.instance.BoneViewForBone(bone);
        // Five or more turns always fail, which stops a branch from spiralling round the board.
        if (numberTurns >= 5) {
            return true;
        }
        if (boneView.LayoutTestPosition.x < BoardView.Center.x - (GameLayout.BoneViewWidth * limits.w)) {
            return true;
        }
        if (boneView.LayoutTestPosition.x > BoardView.Center.x + (GameLayout.BoneViewWidth * limits.e)) {
            return true;
        }
        if (boneView.LayoutTestPosition.y < BoardView.Center.y - (GameLayout.BoneViewWidth * limits.s)) {
            return true;
        }
        if (boneView.LayoutTestPosition.y > BoardView.Center.y + (GameLayout.BoneViewWidth * limits.n)) {
            return true;
        }
        // Now the more precise edges:
        if (branchSide == BranchSide.North) {
            // After two turns a North branch must stay more than two and a half widths above the
            // centre, so it does not curl back onto the spinner.
            if (numberTurns >= 2 && boneView.LayoutTestPosition.y < BoardView.Center.y + (GameLayout.BoneViewWidth * 2.5f)) {
                return true;
            }
            if (numberTurns >= 3 && boneView.LayoutTestPosition.x > BoardView.Center.x - (GameLayout.BoneViewWidth * 2.5f)) {
                return true;
            }
            if (numberTurns >= 4 && boneView.LayoutTestPosition.y > BoardView.Center.y + (GameLayout.BoneViewWidth * limits.n - 6 * GameLayout.BoneViewWidth)) {
                return true;
            }
        }
        if (branchSide == BranchSide.East) {
            if (numberTurns >= 2 && boneView.LayoutTestPosition.x < BoardView.Center.x + (GameLayout.BoneViewWidth * 2.5f)) {
                return true;
            }
            if (numberTurns >= 3 && boneView.LayoutTestPosition.y < BoardView.Center.y + (GameLayout.BoneViewWidth * 2.5f)) {
                return true;
            }
            if (numberTurns >= 4 && boneView.LayoutTestPosition.x > BoardView.Center.x + (GameLayout.BoneViewWidth * limits.e - 6 * GameLayout.BoneViewWidth)) {
                return true;
            }
        }
        if (branchSide == BranchSide.South) {
            if (numberTurns >= 2 && boneView.LayoutTestPosition.y > BoardView.Center.y - (GameLayout.BoneViewWidth * 2.5f)) {
                return true;
            }
            if (numberTurns >= 3 && boneView.LayoutTestPosition.x < BoardView.Center.x + (GameLayout.BoneViewWidth * 2.5f)) {
                return true;
            }
            if (numberTurns >= 4 && boneView.LayoutTestPosition.y < BoardView.Center.y - (GameLayout.BoneViewWidth * limits.s - 6 * GameLayout.BoneViewWidth)) {
                return true;
            }
        }
        if (branchSide == BranchSide.West) {
            if (numberTurns >= 2 && boneView.LayoutTestPosition.x > BoardView.Center.x - (GameLayout.BoneViewWidth * 2.5f)) {
                return true;
            }
            if (numberTurns >= 3 && boneView.LayoutTestPosition.y > BoardView.Center.y - (GameLayout.BoneViewWidth * 2.5f)) {
                return true;
            }
            if (numberTurns >= 4 && boneView.LayoutTestPosition.x < BoardView.Center.x - (GameLayout.BoneViewWidth * limits.w - 6 * GameLayout.BoneViewWidth)) {
                return true;
            }
        }
        return false;
    }

    // This is really the meat of this class. This figures out 
    // what we need to zoom to, where we need to move it to,
    // and how to constrain things for the board.
    public void ZoomBoardForGameData(GameData gameData, bool animate)
    {
        // This is all about getting the bounds of all the stuff the player has played.
        // Create a Rect for the outer most bounds of the layed out bones:
		Rect boardRect = GetBoundsOfBoardBones(gameData);

        // Get minZoomScale for how much bigger/smaller we can zoom
        // where an edge of our newly created rect is the same size as
        // the board view:
        float minZoomScale = GetMinScaleOfContentViewOnBoard(boardRect);
		
		// Move the board, applying the scale to the new bounds of our crappy little rect.
		BoardView.Zoomable.ZoomTo(minZoomScale, animate);
		
		// Based on how we've resized, we need to move the board towards the middle,
		// otherwise we'll be in the wrong place:
		Vector3 boardPosition = new Vector3(-boardRect.center.x*minZoomScale, -boardRect.center.y*minZoomScale, BoardView.BoneParent.localPosition.z);
		// Dragging limits are turned off for the tween and set again only once it ends, so the
		// constraint does not pull the board back mid-move.
		MoveToPositionForZoom(boardPosition, animate, () => {
			SetBoardDragSizeAndOffset(boardRect);
		});
	}
	
	private Rect GetBoundsOfBoardBones(GameData gameData)
	{
		// Create a Rect for the outer most bounds of the layed out bones:
		Rect boardRect = new Rect(0, 0, 0, 0);
		
		gameData.Board.ForEachBone((bone, branchSide, branchIndex) => {
			BoneView boneView = BoneViews.instance.BoneViewForBone(bone);
			Rect boardRectForBone = boneView.RectForPositionOnBoard(boneView.LayoutTestPosition);
			// The rect starts at 0,0 with no size, so the bounds always take in the origin as well
			// as every laid out bone.
			boardRect = Rect.MinMaxRect(Mathf.Min(boardRect.xMin, boardRectForBone.xMin),
				Mathf.Min(boardRect.yMin, boardRectForBone.yMin),
				Mathf.Max(boardRect.xMax, boardRectForBone.xMax),
				Mathf.Max(boardRect.yMax, boardRectForBone.yMax));
		});
	
		return boardRect;
	}
	
	private float GetMinScaleOfContentViewOnBoard(Rect boardRect)
	{
		// Each side of the bounds is at least one bone width, so a one-bone board does not divide
		// by zero or zoom in without limit.
		Vector2 boardSize = new Vector2(Mathf.Max(GameLayout.BoneViewWidth, boardRect.width), Mathf.Max(GameLayout.BoneViewWidth, boardRect.height));
		
		// Compare the two dimensions:
		float minZoomScale = Mathf.Min(GameLayout.BoardSize.x/boardSize.x, GameLayout.BoardSize.y/boardSize.y);
		
		// Clamp that to total limits:
		minZoomScale = Mathf.Clamp(minZoomScale, GameLayout.BoardMinZoom, GameLayout.BoardMaxZoom);
		
		// If the board is filled towards one size and not another, our calculations above will allow
		// the smaller side to rubber band far away. Sizing it down by 10% recenters it:
		return minZoomScale * 0.9f;
	}

	private void MoveToPositionForZoom(Vector3 targetPosition, bool animate, System.Action completed)
	{
		if (animate) {			
			GoTween feltTween = Go.to(BoardView.BoneParent, 0.4f, new GoTweenConfig()
				.localPosition(targetPosition, false)
				.setEaseType(GoEaseType.SineInOut)
				.onIterationStart((s) => {
					BoardView.DraggableView.shouldConstrain = false;
				})
				.onComplete(c => {
					completed();
				})
			);
			CacheCurrentFeltTween(feltTween);
		} else {
			BoardView.BoneParent.localPosition = targetPosition;
			completed();
		}
	}

	private void SetBoardDragSizeAndOffset(Rect boardRect)
	{
		BoardView.DraggableView.shouldConstrain = true;
		BoardView.DraggableView.contentView.Offset = boardRect.center;
		BoardView.DraggableView.contentView.Size = new Vector2(boardRect.width, boardRect.height);
	}

	private void CacheCurrentFeltTween(GoTween feltTween)
	{
		// Only one board tween is kept; a new one destroys the previous one so two moves never
		// fight over the position.
		if (_cachedFeltTween == null) {
			_cachedFeltTween = feltTween;
		} else {
			_cachedFeltTween.destroy();
			_cachedFeltTween = feltTween;
		}
	}

    public DominoDirection LeftTurn(DominoDirection direction) 
    {
        // Adding 4 before the modulo keeps the result in 0 to 3 when the direction is 0; e.g. Up
        // (0) turns to 3.
        return (DominoDirection)(((int)direction - 1 + 4) % 4);
    }

    public Orientation OrientationForBone(Bone bone, int previousValue, DominoDirection direction) 
    {
        if (bone.IsDouble) {
            // Doubles always get the orientation they'd get if turning the direction
            // left, since doubles are always left turning when perpendicular rather than
            // continuing.
            return (Orientation)LeftTurn(direction);
        } else {
            switch (direction) {
                case DominoDirection.Up:
                    if (bone.TopValue == previousValue) {
                        return Orientation.TopDown;
                    } else if (bone.BottomValue == previousValue) {
                        return Orientation.TopUp;
                    }
                    break;
                case DominoDirection.Right:
                    if (bone.TopValue == previousValue) {
                        return Orientation.TopLeft;
                    } else if (bone.BottomValue == previousValue) {
                        return Orientation.TopRight;
                    }
                    break;
                case DominoDirection.Down:
                    if (bone.TopValue == previousValue) {
                        return Orientation.TopUp;
                    } else if (bone.BottomValue == previousValue) {
                        return Orientation.TopDown;
                    }
                    break;
                case DominoDirection.Left:
                    if (bone.TopValue == previousValue) {
                        return Orientation.TopRight;
                    } else if (bone.BottomValue == previousValue) {
                        return Orientation.TopLeft;
                    }
                    break;
            }
        }
        // Fall back to the direction:
        return (Orientation)direction;
    }

    public int LengthForBranch(Branch branch)
    {
        int branchLength = 0;
        foreach (Bone bone in branch) {
            if (bone.IsDouble) {
                branchLength++;
            } else {
                branchLength += 2;
            }
        }
        return branchLength;
    }    

    public Vector2 VectorForDirection(DominoDirection direction) 
    {
        switch (direction) {
            case DominoDirection.Up:
                return new Vector2(0, 1);
            case DominoDirection.Right:
                return new Vector2(1, 0);
            case DominoDirection.Down:
                return new Vector2(0, -1);
            case DominoDirection.Left:
                return new Vector2(-1, 0);
        }
        return Vector2.zero;
    }
	
	// HUD Elements -------------------------------

	public void ResetPlayerHUDWithGoodGuyScore(int goodGuyScore, int badGuyScore, bool isGoodGuysTurn, bool animate)
    {        
        string goodGuyScoreString = string.Empty + goodGuyScore;
        string badGuyScoreString = string.Empty + badGuyScore;
        bool goodGuyScoreHasChanged = false;
        bool badGuyScoreHasChanged = false;
        if (animate) {
            // Only with animate set does a changed score text trigger the pop animation; comparing
            // strings means setting the same score again does nothing.
            goodGuyScoreHasChanged = !goodGuyScoreString.Equals(PlayerScoreText.text);
            badGuyScoreHasChanged = !badGuyScoreString.Equals(OpponentScoreText.text);
        }
        
        if (isGoodGuysTurn) {
            PlayerNameText.Font = BoldTextFont;
            PlayerNameText.Color = GameLayout.PlayerNameHighlightedColor;
            PlayerScoreText.Font = BoldTextFont;
            PlayerScoreText.Color = GameLayout.PlayerNameHighlightedColor;
            PlayerScoreText.text = goodGuyScoreString;
            if (goodGuyScoreHasChanged) {
                AnimateScore(PlayerScoreText);
            }
            
            OpponentNameText.Font = RegularTextFont;
            OpponentNameText.Color = GameLayout.PlayerNameColor;
            OpponentScoreText.Font = RegularTextFont;
            OpponentScoreText.Color = GameLayout.PlayerNameColor;
            OpponentScoreText.text = badGuyScoreString;
            if (badGuyScoreHasChanged) {
                AnimateScore(OpponentScoreText);
            }
            
            // The turn marker follows the name of whoever is to play, five units above that name's
            // centre.
            BulletPoint.localPosition = new Vector3(BulletPoint.localPosition.x, _playerNameTrans.localPosition.y + 5, BulletPoint.localPosition.z);
        } else {
            PlayerNameText.Font = RegularTextFont;
            PlayerNameText.Color = GameLayout.PlayerNameColor;
            PlayerScoreText.Font = RegularTextFont;
            PlayerScoreText.Color = GameLayout.PlayerNameColor;
            PlayerScoreText.text = goodGuyScoreString;
            if (goodGuyScoreHasChanged) {
                AnimateScore(PlayerScoreText);
            }
            
            OpponentNameText.Font = BoldTextFont;
            OpponentNameText.Color = GameLayout.PlayerNameHighlightedColor;
            OpponentScoreText.Font = BoldTextFont;
            OpponentScoreText.Color = GameLayout.PlayerNameHighlightedColor;
            OpponentScoreText.text = badGuyScoreString;
            if (badGuyScoreHasChanged) {
                AnimateScore(OpponentScoreText);
            }
            
            BulletPoint.localPosition = new Vector3(BulletPoint.localPosition.x, _opponentNameTrans.localPosition.y + 5, BulletPoint.localPosition.z);
        }
    }

	private void AnimateScore(Label score)
	{
		float scaleTime = 0.3f;
		
		AnimatingScore.text = score.text;
		AnimatingScore.Color = score.Color;
		_animatingScoreTrans.localPosition = score.CachedTransform.localPosition;
		// The scale is reset before each run, so an animation started while another is still
		// running begins from the default size.
		_animatingScoreTrans.localScale = _animatingScoreDefaultSize;
		AnimatingScore.Alpha = 1;
		_animatingScoreGO.SetActive(true);
		
		// Create a tween flow
		GoTweenFlow flow = new GoTweenFlow();
		// The copy doubles in size while fading out over the same 0.3 seconds, then hides itself.
		GoTween scaleTween = new GoTween(_animatingScoreTrans, scaleTime, new GoTweenConfig().scale(_animatingScoreTrans.localScale.x*2f));
		GoTween labelFadeTween = new GoTween(AnimatingScore, scaleTime, new GoTweenConfig().floatProp("Alpha", 0));
		
		flow.insert(0, scaleTween).insert(0, labelFadeTween);
		flow.setOnCompleteHandler((c) => {
			_animatingScoreGO.SetActive(false);
			flow.destroy();
		});
		
		flow.play();
	}

	public void ResetBoneyardHUDWithBoneyardCount(int boneyardCount)
	{
		// Block games keep the boneyard count hidden and never update it; only Fives shows the
		// board count.
		if (MatchVariant == Match.VariantType.Block) return;
		boneyardCountText.text = boneyardCount.ToString();
	}

	public void ResetBoardCountHUDWithBoardCount(int boardCount)
	{
		if (MatchVariant != Match.VariantType.Fives) return;
		boardCountText.text = boardCount.ToString();
	}

	public void SetGoodGuyName(string name)
	{
		PlayerNameText.text = name;
	}

	public void SetBadGuyName(string name)
	{
		OpponentNameText.text = name;
	}

	public void ShowFirstPlayIndicatorAtIndex(Bone bone)
	{
		// Try to find the right bone
		Vector3 pos = Vector3.zero;
		// Every entry is checked and the last matching key wins; with no match the arrow appears
		// just above the origin.
		foreach (KeyValuePair<string, BoneView> kvp in BoneViews.instance) {
		    if (kvp.Key == bone.Key) {
		        pos = kvp.Value.CachedTransform.localPosition;
		    }
		}

		// The arrow rests 70 above the bone and bounces 15 down toward it; four ping-pong
		// iterations give two full bounces.
		pos += new Vector3(0, 70f, -5f);
		Vector3 posOffset = pos;
		posOffset -= new Vector3(0, 15f, -5f);

		// Any previous arrow chain is destroyed first so only one animation moves the arrow.
		StopArrowAnimation();
		
		_arrowAnimation = new GoTweenChain(new GoTweenCollectionConfig()
			.onBegin((cw) => {
				_arrowTrans.localPosition = pos;
				ArrowGO.SetActive(true);
			})
			.setIterations(4, GoLoopType.PingPong)
			.onComplete((c => {
				ArrowGO.SetActive(false);
				_arrowAnimation.destroy();
			}))
		);

		GoTween tweenUp = new GoTween(_arrowTrans, 0.3f, new GoTweenConfig().localPosition(posOffset, false));
		GoTween tweenDown = new GoTween(_arrowTrans, 0.3f, new GoTweenConfig().localPosition(pos, false));

		_arrowAnimation.append(tweenUp);
		_arrowAnimation.append(tweenDown);

		_arrowAnimation.play();
	}
	
	public void StopArrowAnimation()
	{
		if (_arrowAnimation != null) {
			_arrowAnimation.destroy();
			_arrowAnimation = null;
			ArrowGO.SetActive(false);
		}
	}

	public void SetPlayIndicatorGlow(BranchSide branch, Board board)
	{
		// No branch or no board hides the glow; the glow takes the position, rotation and scale of
		// the bone at the head of the branch.
		if (branch == BranchSide.None || board == null) {
			if (GlowGO.activeSelf) {
				GlowGO.SetActive(false);
			}
			// No glow for none.
			return;
		}
		
		Head playHead = board.HeadAtBranchSide(branch);
		if (playHead != null) {		
			BoneView bv = BoneViews.instance.BoneViewForBone(playHead.Bone);
			if (bv != null) {
				// Safety catch.
				if (!GlowGO.activeSelf) {
					GlowGO.SetActive(true);
				}
				
				// Position it:
				if (_glowTrans.localPosition != bv.CachedTransform.localPosition) {
					_glowTrans.localPosition = bv.CachedTransform.localPosition;
				}
				
				// Rotation:
				if (_glowTrans.localRotation != bv.CachedTransform.localRotation) {
					_glowTrans.localRotation = bv.CachedTransform.localRotation;
				}
				
				// Scale:
				if (GlowSprite.scale.x != bv.Scale) {
					GlowSprite.scale = new Vector3(bv.Scale, bv.Scale, 1);
				}
			}
		}	
	}

	public void UpdateAllPips()
	{
		foreach(KeyValuePair<string, BoneView> kvp in BoneViews.instance) {
			if (kvp.Value != null) {
				kvp.Value.SetNeedsLayout();
			}
		}
	}

	public void HideGameOverModal()
	{
		// The getter reads GameController.Instance.game, so this must not run before a game exists
		// unless blitz mode is on.
		if (gameOverModal != null) {
			gameOverModal.CachedGameObject.SetActive(false);
		}
	}
}
