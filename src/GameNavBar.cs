/*
 * Binds the game screen's nav bar: Back exits the game, the burger button toggles the game menu,
 * and Chat opens chat even while its button is disabled. Other button modes get no action from
 * these overrides.
 */
using UnityEngine;

public class GameNavBar : NavBar {
	protected override void OnLeftButtonModeChanged(LeftButtonModeType mode) {
		if (mode == LeftButtonModeType.Back) {
			SetLeftButtonAction(Back);
		}
	}
	
	protected override void OnRightButtonModeChanged(RightButtonModeType mode) {
		if (mode == RightButtonModeType.Burger) {
			SetRightButtonAction(ToggleGameMenu);
		}
	}
	
	protected override void OnRightContextButtonModeChanged(RightButtonModeType mode) {
		if (mode == RightButtonModeType.Chat) {
			SetRightContextButtonAction(Chat);
			SetRightContextButtonDisabledAction(Chat);
		}
	}
	
	public void ToggleGameMenu() {
		RootView.Instance.ToggleGameMenu();
	}
	
	public void Back() {
		GameController.Instance.ExitGame(null);
	}

	public void Chat() {
		RootView.Instance.ShowChat(null);
	}
}
