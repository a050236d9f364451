/*
 * Shows the same modal as the game-over operation but fills in only the two names, so scores and
 * the win flag are left as they were. It then fades and scales the modal in over 0.15 seconds.
 */
using System.Collections;

public class ShowGameQuitOrExpiredOperation : GameViewOperation
{
	private GameOverModal _gameOverModal;
	private float _startScale = 0.5f;
	private float _fadeDuration = 0.15f;

	public ShowGameQuitOrExpiredOperation(GameView gameView) : base(gameView)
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
	}

	private void StartTween()
	{
		_gameOverModal.CachedGameObject.SetActive(true);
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
		// Cancelling only deactivates the modal, because no reference to the tween is kept.
		_gameOverModal.CachedGameObject.SetActive(false);
		Canceled = true;
	}
}
