/*
 * Builds the in-game menu for the current match. LayoutForMatch hides every button, then shows and
 * stacks the ones that apply; it runs from OnEnable and whenever the Resign button's autolayout
 * updates. AI matches get only a Delete button. Multiplayer matches get Stats, Resign or Delete,
 * and Mute or Unmute, depending on match type, mute state and opponent. Mute and unmute ask for
 * confirmation and call the opponent's Block or Unblock. On success they swap the buttons, set the
 * match's isMuted flag and post a notification.
 */
using UnityEngine;

public class GameMenu : BehaviourBase {
	public StandardButton StatsButton;
	public StandardButton ResignGameButton;
	public StandardButton MuteButton;
	public StandardButton UnMuteButton;
	public StandardButton DeleteButton;
	public Button CloseButton;
	public Label OpponentNameLabel;

	[HideInInspector] public GameController gameController;

	private Match _match;
	/// <summary>
	/// Vertical spacing between stacked rows. Lower rows sit at multiples of this value below the
	/// Stats button's Y.
	/// </summary>
	private float _buttonHeight = 60;

	public Match Match {
		get { return _match; }
		set { _match = value;}
	}
		
	/// <summary>
	/// Null when Match is not a multiplayer match; LayoutForMatch uses that to choose the AI
	/// layout.
	/// </summary>
	private MultiplayerMatch _multiplayerMatch {
		get { return Match as MultiplayerMatch; }
	}

	private AIMatch _aiMatch {
		get { return Match as AIMatch; }
	}

	public void Start() {
		Autolayout autoLayout = ResignGameButton.GetComponent<Autolayout>();
		if (autoLayout != null) {
			autoLayout.LayoutUpdated += LayoutForMatch;
		}
		
		StatsButton.OnTap += GoToStatsView;
		ResignGameButton.OnTap += ResignGame;
		DeleteButton.OnTap += DeleteGame;
		MuteButton.OnTap += BlockUserAndMuteMatch;
		UnMuteButton.OnTap += UnBlockUserAndUnMuteMatch;
		CloseButton.OnTap += Close;
	}

	/// <summary>
	/// Re-runs the layout every time the menu is shown, so it reflects whichever match is assigned.
	/// </summary>
	public void OnEnable() {
		LayoutForMatch();
	}

	/// <summary>
	/// Acts only when the match has an opponent. It leaves the game view for the opponent screen,
	/// and the callback hands that screen a fresh casual match built from the opponent.
	/// </summary>
	public void GoToStatsView(Button button) {
		if (_multiplayerMatch != null && _multiplayerMatch.Opponent != null) {
			HideGameMenu();
			RootView.Instance.ExitGameView(RootView.Instance.AppNavController.OpponentViewController, delegate(ViewController vc) {
				OpponentViewController controller = vc as OpponentViewController;
				if (controller != null) {
					CasualMultiplayerMatch match = new CasualMultiplayerMatch(_multiplayerMatch.Opponent);
					controller.Match = match;
				}
			});	
		}
	}

	public void ResignGame(Button button) {
		// The menu closes only if GameController reports that the resign went through.
		GameController.Instance.ResignGame(delegate(bool resigned) {
			if (resigned) {
				HideGameMenu();
			}
		});
	}
	
	void DeleteGame(Button Button) {
		GameController.Instance.DeleteGame(delegate(bool deleted) {
			if (deleted) {
				HideGameMenu();
			}
		});
	}

	public void BlockUserAndMuteMatch(Button button) {
		// Requires a multiplayer match whose opponent participant has a user ID. Button index 1 is
		// the confirm choice. On success the name label is refreshed and the muted layout applied;
		// a timeout or failure only shows its indicator.
		if (_multiplayerMatch != null && !string.IsNullOrEmpty(_multiplayerMatch.opponentParticipant.userUUID)) {
			Alert.Instance.Show("Are you sure?", "We will hide their name, disable chat, and block future challenges between you.",
				"Cancel", "Mute!",
				delegate(int buttonIndex) {
				if (buttonIndex == 1) {
					Successometer.Instance.Show("Muting...");
					
					_multiplayerMatch.Opponent.Block(delegate(ModelResponse response)
					{
						if (response.IsSuccess) {
							Successometer.Instance.SucceedAndHide();
							OpponentNameUpdated();
							ToggleMuteMatch(true);
						} else if (response.IsTimeout) {
							Successometer.Instance.TimeoutAndHide();
						} else {
							Successometer.Instance.FailAndHide();
						}
					});
				}
			}, false);
		}
	}

	public void UnBlockUserAndUnMuteMatch(Button button) {
		if (_multiplayerMatch != null && !string.IsNullOrEmpty(_multiplayerMatch.Opponent.uuid)) {
			Alert.Instance.Show("Unmute player?", "This will reveal their username, allow chat, and let them challenge you to new games.", 
				"Cancel", "Unmute!",
				delegate(int buttonIndex) {
				if (buttonIndex == 1) {
					Successometer.Instance.Show("Unmuting...");
					
					_multiplayerMatch.Opponent.Unblock(delegate(ModelResponse response)
					{
						if (response.IsSuccess) {
							Successometer.Instance.SucceedAndHide();
							OpponentNameUpdated();
							ToggleMuteMatch(false);
						} else if (response.IsTimeout) {
							Successometer.Instance.TimeoutAndHide();
						} else {
							Successometer.Instance.FailAndHide();
						}
					});
				}
			}, false);
		}
	}

	void OpponentNameUpdated() {
		SetOpponentNameLabel(_multiplayerMatch.OpponentUsername);
		NotificationCenter.Instance.PostNotification(NotificationType.OpponentNameUpdated);
	}

	/// <summary>
	/// Muting swaps Mute for Unmute in the same spot and disables Stats; unmuting shows Mute again
	/// and re-enables Stats. Both set isMuted on the match and post a notification.
	/// </summary>
	void ToggleMuteMatch(bool mute) {
		if (mute) {
			MuteButton.CachedGameObject.SetActive(false);
			UnMuteButton.CachedGameObject.SetActive(true);
			StatsButton.State = StandardButton.StateType.Disabled;
			UnMuteButton.CachedTransform.localPosition = MuteButton.CachedTransform.localPosition;
			_multiplayerMatch.isMuted = true;
			NotificationCenter.Instance.PostNotification(NotificationType.GameMuted);
		} else {
			MuteButton.CachedGameObject.SetActive(true);
			UnMuteButton.CachedGameObject.SetActive(false);
			StatsButton.State = StandardButton.StateType.Normal;
			_multiplayerMatch.isMuted = false;
			NotificationCenter.Instance.PostNotification(NotificationType.GameUnMuted);
		}
	}

	public void Close(Button button) {
		HideGameMenu();
	}

	void HideGameMenu() {
		RootView.Instance.HideGameMenu();
	}

	/// <summary>
	/// Example with Stats at Y=0 and rows 60 apart. An unmuted casual match with an opponent shows
	/// Stats at 0, Resign or Delete at -60 and Mute at -120. A blitz match has no Stats, so Resign
	/// or Delete sits at 0 and Mute at -60. A muted match shows Unmute at -60.
	/// </summary>
	void LayoutForMatch() {
		// With no match assigned, nothing is laid out and the buttons keep their previous state.
		if (Match == null) { return; }
		bool isMatchMultiplayer = _multiplayerMatch != null;
		bool isMatchCasual = _multiplayerMatch is CasualMultiplayerMatch;
		bool isMatchBlitz = _multiplayerMatch is BlitzMultiplayerMatch;
		bool hasOpponent = false;
		bool casualAndUnmuted = false;
		bool blitzOrMuted = false;
		bool canOfferMute = false;
		if (_multiplayerMatch != null) {
			hasOpponent = _multiplayerMatch.Opponent != null;
			casualAndUnmuted = isMatchCasual && !_multiplayerMatch.isMuted && hasOpponent;
			blitzOrMuted = isMatchBlitz || _multiplayerMatch.isMuted || !hasOpponent;
			// The mute option is offered for an unmuted match with a named opponent where neither
			// side uses a temporary identity.
			canOfferMute = isMatchMultiplayer && !_multiplayerMatch.isMuted && hasOpponent && !LocalUser.Instance.hasTemporaryIdentity && !_multiplayerMatch.Opponent.HasTemporaryIdentity;
		}

		// Starts from all-hidden, so the branches below only turn on what applies.
		DisableAllButtons();

		if (!isMatchMultiplayer) {
			ShowButtonLayoutForAIGame();
			return;
		}

		// The Stats button's Y anchors every row, whether or not Stats is shown.
		float buttonYPosition = StatsButton.CachedTransform.localPosition.y;

		SetOpponentNameLabel(_multiplayerMatch.OpponentUsername);

		if (casualAndUnmuted) {
			StatsButton.CachedGameObject.SetActive(true);
			StatsButton.State = StandardButton.StateType.Normal;
		}

		if (blitzOrMuted) {
			ResignGameButton.CachedTransform.localPosition = StatsButton.CachedTransform.localPosition;
		} else {
			ResignGameButton.CachedTransform.localPosition = new Vector3(ResignGameButton.CachedTransform.localPosition.x, buttonYPosition - _buttonHeight, ResignGameButton.CachedTransform.localPosition.z);
		}
		ShowCorrectEndGameButton();
			
		
		if (canOfferMute) {
			if (blitzOrMuted) {
				MuteButton.CachedTransform.localPosition = new Vector3(MuteButton.CachedTransform.localPosition.x, buttonYPosition - 1 * _buttonHeight, MuteButton.CachedTransform.localPosition.z);
			} else {
				MuteButton.CachedTransform.localPosition = new Vector3(MuteButton.CachedTransform.localPosition.x, buttonYPosition - 2 * _buttonHeight, MuteButton.CachedTransform.localPosition.z);
			}
			MuteButton.CachedGameObject.SetActive(true);
		} else if (_multiplayerMatch.isMuted && hasOpponent) {
			UnMuteButton.CachedTransform.localPosition = new Vector3(UnMuteButton.CachedTransform.localPosition.x, buttonYPosition - 1 * _buttonHeight, UnMuteButton.CachedTransform.localPosition.z);
			UnMuteButton.CachedGameObject.SetActive(true);
		}
	}

	void SetOpponentNameLabel(string opponentsName) {
		OpponentNameLabel.text = string.Format("vs. {0}", opponentsName);
	}
	
	/// <summary>
	/// Finished matches get Delete in the Resign slot; active matches show Resign.
	/// </summary>
	void ShowCorrectEndGameButton() {
		if (!MultiplayerMatch.IsActiveStatus(_multiplayerMatch.status)) {
			DeleteButton.CachedTransform.localPosition = ResignGameButton.CachedTransform.localPosition;
			DeleteButton.CachedGameObject.SetActive(true);
		} else {
			ResignGameButton.Text = "Resign Game";
			ResignGameButton.CachedGameObject.SetActive(true);
		}
	}

	/// <summary>
	/// AI matches offer only Delete, placed in the top row.
	/// </summary>
	void ShowButtonLayoutForAIGame() {
		SetOpponentNameLabel(_aiMatch.ComputerName());
		
		DeleteButton.CachedGameObject.SetActive(true);
		DeleteButton.CachedTransform.localPosition = StatsButton.CachedTransform.localPosition;
	}

	void DisableAllButtons() {
		StatsButton.CachedGameObject.SetActive(false);
		ResignGameButton.CachedGameObject.SetActive(false);
		MuteButton.CachedGameObject.SetActive(false);
		UnMuteButton.CachedGameObject.SetActive(false);
		DeleteButton.CachedGameObject.SetActive(false);
	}
}
