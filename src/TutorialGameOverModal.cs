/*
 * Game-over modal for the tutorial: its layout is the base layout plus the result text, and it
 * raises DidClickDone when the done button is tapped.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(ViewFrame))]
public class TutorialGameOverModal : GameOverModal
{
    public Button doneButton;

    public TutorialGameOverModal() {}

    public event Action DidClickDone;

    public void Start()
    {
        // The handler is added in Start and removed in OnDestroy, so the button keeps no reference
        // to a destroyed modal.
        this.doneButton.OnTap += Done;
    }

    public void OnDestroy()
    {
        this.doneButton.OnTap -= Done;
    }

    public void Done(Button button)
    {
        if (this.DidClickDone != null) this.DidClickDone();
    }

    override protected void Layout()
    {
        base.Layout();
        this.SetResultText();
    }
}
