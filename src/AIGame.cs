/// <summary>
/// Runs the computer opponent's turns on top of Game. After a turn change, a replay or an opening
/// move, it checks whether the good guy is to move, and if not it calls AIPlay. AIPlay makes the
/// opening play when the spinner is empty. Otherwise it takes the strategy's best play, and failing
/// that it draws from the boneyard until a drawn bone fits or nothing is left to draw.
/// </summary>
public class AIGame : Game
{
	public AIMatch.DifficultyType Difficulty;

	private AIStrategy _strategy;

	public AIGame (AIMatch match) : base (match)
	{
		Difficulty 		= match.Difficulty;
	}

	public AIStrategy Strategy
	{
		get
		{
			// Builds a default strategy bound to this game on first use. A strategy assigned
			// through the setter is used as given, and its Game is not set here.
			if (_strategy == null)
			{
				_strategy 		= new AIStrategy ();
				_strategy.Game	= this;
			}
			return _strategy;
		}

		set
		{
			_strategy 		= value;
		}
	}

	public override void NextTurn ()
	{
		base.NextTurn ();
		
		if (!IsGoodGuysTurn)
		{
			AIPlay ();
		}
	}

	public override void PlayAgain ()
	{
		base.PlayAgain();
		
		if (!IsGoodGuysTurn)
		{
			AIPlay();
		}
	}
	
	public override void OpponentPlayIfFirst ()
	{
		base.OpponentPlayIfFirst();
		
		if (!IsGoodGuysTurn)
		{
			AIPlay ();
		}
	}

	public void AIPlay ()
	{
		if (this.Board.Spinner.IsEmptySpinner)
		{
			MakeFirstPlay ();
			return;
		}

		if (AITryPlayAll ())
		{
			return;
		}
		
		AIDrawAndTryPlay ();
	}

	void MakeFirstPlay ()
	{
		Play play		= null;
		if (MustPlayHighestBoneThisTurn)
		{
			Bone highestBone	= HighestBoneForPlayer (CurrentPlayer);
			play				= new Play (highestBone, BranchSide.Spinner);
		}
		else
		{
			play			= Strategy.BestFirstPlay ();
		}
		MakePlay (play);
	}
	
	public void AIDrawAndTryPlay ()
	{
		Bone bone		= default (Bone);
		// Each drawn bone is tried at once. If it fits no head, the method recurses to draw again,
		// so the recursion depth is bounded by the boneyard size. An empty boneyard ends the turn
		// without a play.
		if (!AIDrawFromBoneyard (ref bone))
		{
			EndTurnWithPlay (false);
			return;
		}

		if (!AITryPlayBone (bone))
		{
			AIDrawAndTryPlay();
		}
	}

	public virtual bool AITryPlayAll ()
	{
		Play play		= Strategy.BestPlay ();
		if (play != null)
		{
			MakePlay (play);
			return true;
		}
		return false;
	}
	
	public bool AITryPlayBone (Bone bone)
	{
		bool areEastWestPlayed		= Board.AreEastWestPlayed ();

		bool didPlay				= false;
		// Until east and west are played, only the other sides are tried. The first matching head
		// takes the bone, and didPlay makes the remaining branches return early.
		Board.ForEachBranch (delegate (Branch branch, BranchSide branchSide)
							{
								// don't check until heads are in play unless it's the spinner
								if (!areEastWestPlayed && (branchSide == BranchSide.Spinner || branchSide == BranchSide.South))
								{
									return;
								}

								if (didPlay)
								{
									return;
								}
								Head head			= Board.HeadAtBranchSide (branchSide);
								
								if (!(head is Head))
								{
									return;
								}
								if (bone.MatchesHead (head))
								{
									MakePlay (new Play (bone, branchSide));
									didPlay		= true;
								}
							});
		return didPlay;
	}

	public virtual bool AIDrawFromBoneyard (ref Bone bone)
	{
		int index		= Boneyard.IndexOfRandomBone();
		
		if (index == -1)
		{
			return false;
		}

		bone			= Boneyard[index];
		PlayerDrawBoneFromBoneyard (BadGuy, bone, true);
		return true;
	}

	public virtual void MakePlay (Play play)
	{
		PlayOnBranchSide (play.Bone, play.BranchSide);
	}
}
