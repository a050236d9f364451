/*
 * Fills the game-over modal with both names and scores, then fades and scales it in from half size
 * over 0.15 seconds. The operation completes when the tween ends. Cancel deactivates the modal.
 */
using System.Collections;

public class ShowGameOverOperation : DataDependentGameViewOperation
{
	private GameOverModal _gameOverModal;
	private float _startScale = 0.5f;
	private float _fadeDuration = 0.15f;

	public ShowGameOverOperation(GameData gameData, GameView gameView) : base(gameData, gameView)
	{
		_gameOverModal = gameView.gameOverModal;
	}

	public override IEnumerator Run()
	{
		Layout();
		StartTween();

		while (true) {
			yield return null;
		}
	}

	private void Layout()
	{
		_gameOverModal.SetPlayerName(_gameView.PlayerNameText.text);
		_gameOverModal.SetOpponentName(_gameView.OpponentNameText.text);
		_gameOverModal.SetPlayerScore(_gameData.GoodGuy.Score.ToString());
		_gameOverModal.SetOpponentScore(_gameData.BadGuy.Score.ToString());
		// A tie counts as a loss for the player because the comparison is strict. For example, 150
		// to 150 gives false.
		_gameOverModal.PlayerWon = _gameData.GoodGuy.Score > _gameData.BadGuy.Score;
	}

	private void StartTween()
	{
		_gameOverModal.CachedGameObject.SetActive(true);
		// Starting values are set before the tween, which drives alpha from 0 to 1 and scale from
		// 0.5 to 1.
		_gameOverModal.Scale = _startScale;
		_gameOverModal.Alpha = 0.0f;

		Go.to(_gameOverModal, _fadeDuration, new GoTweenConfig()
			.floatProp("Alpha", 1.0f)	
			.floatProp("Scale", 1.0f)
			.setEaseType(GoEaseType.SineOut)
			.onComplete((AbstractGoTween c) => {
				Completed = true;
			}));
	}

	public override void Cancel()
	{
		_gameOverModal.CachedGameObject.SetActive(false);
		Canceled = true;
	}
}
