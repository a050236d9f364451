/*
 * Base operation that keeps the GameView for its subclasses.
 */
using UnityEngine;

public abstract class GameViewOperation : BaseOperation
{
	protected GameView _gameView;
	public GameViewOperation(GameView gameView)
	{
		_gameView = gameView;
	}
}
