/*
 * Relays taps on the rematch and home buttons to the DidTapRematch and DidTapHome events, for
 * whatever code owns the game-over screen.
 */
using System;
using UnityEngine;

public class BlitzGameOverModal : MultiplayerGameOverModal
{
	public event Action DidTapRematch;
	public event Action DidTapHome;

	//inspector assigned
	public Button rematchButton;
	public Button homeButton;

	public void Start()
	{
		rematchButton.OnTap += HandleRematch;
		homeButton.OnTap += HandleHome;
	}

    public void OnDestroy()
    {
		rematchButton.OnTap -= HandleRematch;
		homeButton.OnTap -= HandleHome;
    }

	public void HandleRematch(Button button)
	{
		// Raising an event with no subscribers would throw, so the tap is ignored in that case.
		if(DidTapRematch != null) {
			DidTapRematch();
		}
	}

	public void HandleHome(Button button)
	{
		if(DidTapHome != null) {
			DidTapHome();
		}
	}
}
