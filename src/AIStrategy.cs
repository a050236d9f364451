using System.Collections.Generic;

/// <summary>
/// Picks the computer's play. Each legal play is tried on a copy of the board and rated from what
/// the computer can know: its own hand, the board and the count of the opponent's hand. Easy takes
/// points and sheds heavy bones; Normal also weighs the opponent's likely reply and keeps its suits;
/// Hard also tries to leave the opponent without a play and itself with one. Ties go to the later
/// play (North, East, South, West order).
/// </summary>
public class AIStrategy
{
	public AIGame Game;

	/// <summary>
	/// The opening bone, placed on the spinner; the highest bone when the rules force it.
	/// </summary>
	public Play BestFirstPlay()
	{
		Player player = Game.CurrentPlayer;
		if (Game.MustPlayHighestBoneThisTurn || player.Bones.Count == 0)
		{
			return new Play(Game.HighestBoneForPlayer(player), BranchSide.Spinner);
		}
		List<Play> plays = new List<Play>();
		foreach (Bone bone in player.Bones)
		{
			plays.Add(new Play(bone, BranchSide.Spinner));
		}
		return BestOf(plays);
	}

	/// <summary>
	/// Null when the current player has no bone that matches an open end.
	/// </summary>
	public Play BestPlay()
	{
		Board board = Game.Board;
		board.CalculateHeads();
		List<Play> plays = new List<Play>();
		foreach (Bone bone in Game.CurrentPlayer.Bones)
		{
			board.ForEachBranchSide((side) =>
			{
				if (bone.MatchesHead(board.HeadAtBranchSide(side)))
				{
					plays.Add(new Play(bone, side));
				}
			});
		}
		return BestOf(plays);
	}

	Play BestOf(List<Play> plays)
	{
		Play best = null;
		foreach (Play play in plays)
		{
			Rate(play);
			if (best == null || play.Strength >= best.Strength)
			{
				best = play;
			}
		}
		return best;
	}

	void Rate(Play play)
	{
		Player player = Game.CurrentPlayer;
		Player opponent = (player == Game.GoodGuy) ? Game.BadGuy : Game.GoodGuy;
		Board board = Game.Board.Clone();
		board.AddBoneToBranchSide(play.Bone, play.BranchSide);
		play.Score = ScoreFor(board);

		// Suit health: the bones left in hand that still match an end, and on how many ends.
		List<Bone> hand = new List<Bone>();
		HashSet<BranchSide> sides = new HashSet<BranchSide>();
		play.SuitHealth = 0;
		foreach (Bone bone in player.Bones)
		{
			if (bone == play.Bone)
			{
				continue;
			}
			hand.Add(bone);
			bool matches = false;
			board.ForEachBranchSide((side) =>
			{
				if (bone.MatchesHead(board.HeadAtBranchSide(side)))
				{
					matches = true;
					sides.Add(side);
				}
			});
			play.SuitHealth += matches ? 1 : 0;
		}
		// The opponent changes one end a turn, so a play on two ends survives its reply.
		play.AllowsGuaranteedPlayNextMove = sides.Count > 1;

		// The bones the computer can't see: the opponent's hand and the boneyard, or the bones out
		// of play in Block.
		HashSet<Bone> seen = new HashSet<Bone>(hand);
		board.ForEachBone((bone, side, index) => seen.Add(bone));
		List<Bone> unseen = new List<Bone>();
		foreach (Bone bone in Game.Bones.Values)
		{
			if (!seen.Contains(bone))
			{
				unseen.Add(bone);
			}
		}
		int held = opponent.Bones.Count;
		int playable = 0;
		List<int> replies = new List<int>();
		foreach (Bone bone in unseen)
		{
			int best = -1;
			board.ForEachBranchSide((side) =>
			{
				if (bone.MatchesHead(board.HeadAtBranchSide(side)))
				{
					Board reply = board.Clone();
					reply.AddBoneToBranchSide(bone, side);
					best = System.Math.Max(best, ScoreFor(reply));
				}
			});
			if (best >= 0)
			{
				playable++;
				replies.Add(best);
			}
		}
		// The chance that at least one playable bone is among the opponent's.
		float none = 1f;
		for (int ix = 0; ix < held && unseen.Count - ix > 0; ix++)
		{
			none *= (float)System.Math.Max(0, unseen.Count - playable - ix) / (unseen.Count - ix);
		}
		play.ChanceOfOpponentPlaying = 1f - none;
		// The expected best reply score, taking each bone as held with chance held / unseen.
		replies.Sort((x, y) => y.CompareTo(x));
		float chance = unseen.Count > 0 ? System.Math.Min(1f, (float)held / unseen.Count) : 0f;
		float notYet = 1f;
		play.ProbableOpponentScore = 0f;
		foreach (int score in replies)
		{
			play.ProbableOpponentScore += score * chance * notYet;
			notYet *= 1f - chance;
		}

		// Heavy bones cost points when the round ends; Block has no draws to make up for them.
		bool isBlock = Game.Variant == Match.VariantType.Block;
		float shed = play.Bone.ValueTotal * (isBlock ? 0.8f : 0.2f);
		switch (Game.Difficulty)
		{
			case AIMatch.DifficultyType.Easy:
				play.Strength = play.Score + play.Bone.ValueTotal * 0.1f;
				break;
			case AIMatch.DifficultyType.Normal:
				play.Strength = play.Score - play.ProbableOpponentScore + play.SuitHealth + shed;
				break;
			default:
				play.Strength = play.Score - play.ProbableOpponentScore + play.SuitHealth * 1.5f + shed
					- play.ChanceOfOpponentPlaying * (isBlock ? 8f : 3f)
					+ (play.AllowsGuaranteedPlayNextMove ? 2f : 0f);
				break;
		}
	}

	int ScoreFor(Board board)
	{
		if (Game.Variant != Match.VariantType.Fives)
		{
			return 0;
		}
		board.CalculateBoardCount();
		return (board.BoardCount % 5 == 0) ? board.BoardCount : 0;
	}
}
