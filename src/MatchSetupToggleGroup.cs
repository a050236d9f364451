using UnityEngine;

/// <summary>
/// Gives typed access to a toggle's buttons.
/// </summary>
public class MatchSetupToggleGroup : BehaviourBase {
    public Toggle toggle;
    public Label label;

    [HideInInspector]
    public StandardButton[] buttons;

    // -------------------
    // MonoBehaviour
    // -------------------

    public void Awake() {
        // Every toggle button is cast to StandardButton, and the cast throws on any other type.
        buttons = new StandardButton[toggle.buttons.Length];
        for (int i = 0; i < toggle.buttons.Length; i++) {
            Button button = toggle.buttons[i];
            buttons[i] = (StandardButton)button;
        }
    }
}
