/*
 * Ends a multiplayer match by rerunning the base game-over layout each time the end type is set. A
 * completed game shows the name and score labels. A resigned or expired game hides them and shows
 * a status line instead. The base class's winner flag decides whether that line blames the player
 * or the opponent.
 */
using UnityEngine;

public class MultiplayerGameOverModal : GameOverModal
{
	public enum GameEndedType
	{
		Completed,
		Resigned,
		Expired
	}

	private const string PlayerResignedStatusText = "You resigned the game"; 
	private const string PlayerExpiredStatusText = "You let the game expire";
	private const string OpponentResignedStatusText = "Your opponent resigned the game"; 
	private const string OpponentExpiredStatusText = "Your opponent let the game expire";

	public Label statusLabel;
	protected GameEndedType _gameEnded;

	/// <summary>
	/// Write-only, and every assignment relayouts at once using whatever _playerWon the base holds
	/// at that moment.
	/// </summary>
	public GameEndedType GameEnded
	{
		set 
		{
			_gameEnded = value;
			Layout();
		}
	}

	public virtual void OnDisable()
	{
		// Resets to Completed on disable, so a reused modal defaults to the score layout unless
		// the value is set again.
		_gameEnded = GameEndedType.Completed;
	}

	public virtual void SetMuted(bool isMuted) { }

	protected override void Layout()
	{
		base.Layout();
		SetResultText();
		SetStatusText();
		bool didComplete = _gameEnded == GameEndedType.Completed;
		LayoutForDidComplete(didComplete);
	}

	protected virtual void LayoutForDidComplete(bool didComplete)
	{
		statusLabel.CachedGameObject.SetActive(!didComplete);
		playerNameLabel.CachedGameObject.SetActive(didComplete);
		playerScoreLabel.CachedGameObject.SetActive(didComplete);
		opponentNameLabel.CachedGameObject.SetActive(didComplete);
		opponentScoreLabel.CachedGameObject.SetActive(didComplete);
	}

	private void SetStatusText()
	{
		// Completed leaves the status text untouched, since the label is hidden in that case.
		if(_gameEnded == GameEndedType.Resigned){
			SetResignedStatusText();
		} else if(_gameEnded == GameEndedType.Expired){
			SetExpiredStatusText();
		}
	}

	private void SetResignedStatusText()
	{
		// If the local player won, the opponent is the one who resigned.
		if (_playerWon)
		{
			statusLabel.text = OpponentResignedStatusText;
		}
		else
		{
			statusLabel.text = PlayerResignedStatusText;
		}
	}

	private void SetExpiredStatusText()
	{
		if (_playerWon)
		{
			statusLabel.text = OpponentExpiredStatusText;
		}
		else
		{
			statusLabel.text = PlayerExpiredStatusText;
		}
	}
}
