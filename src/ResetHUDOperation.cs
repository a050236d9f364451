/*
 * Refreshes the chosen HUD parts (player scores and turn, boneyard count, board count) from the
 * game data in a single step. With no game data, each chosen count and score is set to zero.
 */
using System;
using System.Collections;

public class ResetHUDOperation : DataDependentGameViewOperation
{
	private bool _layoutPlayer;
	private bool _layoutBoardCount;
	private bool _layoutBoneyardCount;
	private bool _animate;

	public ResetHUDOperation(GameData gameData, GameView gameView, LayoutFlags flags, bool animate = false) : base(gameData, gameView)
	{
		if ((flags & LayoutFlags.Player) == LayoutFlags.Player) {
			_layoutPlayer = true;
		}

		if ((flags & LayoutFlags.BoardCount) == LayoutFlags.BoardCount) {
			_layoutBoardCount = true;
		}

		if ((flags & LayoutFlags.BoneyardCount) == LayoutFlags.BoneyardCount) {
			_layoutBoneyardCount = true;
		}

		_animate = animate;
	}

	public override IEnumerator Run()
	{
		// All the work is synchronous, so completion is set before the single yield.
		Do();
		Completed = true;
		yield return null;
	}

	public void Do()
	{
		if (_layoutPlayer) {
			if(_gameData == null) {
				// Without game data, scores are zero, the turn flag is passed as true and the
				// change is not animated.
				_gameView.ResetPlayerHUDWithGoodGuyScore(0,0, true, false);
			}
			else {
				_gameView.ResetPlayerHUDWithGoodGuyScore(_gameData.GoodGuy.Score, _gameData.BadGuy.Score, _gameData.IsGoodGuysTurn, _animate);
			}
		}

		if (_layoutBoneyardCount) {
			if(_gameData == null) {
				_gameView.ResetBoneyardHUDWithBoneyardCount(0);
			}
			else {
				_gameView.ResetBoneyardHUDWithBoneyardCount(_gameData.Boneyard.Count);
			}
		}

		if (_layoutBoardCount) {
			if(_gameData == null) {
				_gameView.ResetBoardCountHUDWithBoardCount(0);
			}
			else {
				_gameView.ResetBoardCountHUDWithBoardCount(_gameData.Board.BoardCount);
			}
		}
	}

	[Flags]
	public enum LayoutFlags
	{
		None		 = 0,
		Player		 = 1 << 0,
		BoardCount	 = 1 << 1,
		BoneyardCount = 1 << 2,
		/// <summary>
		/// All is 7, selecting all three parts.
		/// </summary>
		All			 = Player | BoardCount | BoneyardCount
	}
}
