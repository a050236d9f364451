/*
 * Forwards taps on the delete-all button to the OnDeleteButtonPressed callback, if one is set.
 */
using System;
using UnityEngine;

public class GameOverHeader : MonoBehaviour {
    public Action OnDeleteButtonPressed = null;

    public Button DeleteAllButton;

    public void Start() {
        if (DeleteAllButton != null) {
            DeleteAllButton.OnTap += HandleDelete;
        }
    }

    // -------------
    // User Actions
    // -------------

    public void HandleDelete(Button button) {
        if (OnDeleteButtonPressed != null) {
            OnDeleteButtonPressed();
        }
    }
}
