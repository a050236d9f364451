/*
 * Adds a Casual button to the match type menu, attached and detached together with the base
 * buttons; each tap sends the player to multiplayer opponent selection with a new
 * CasualMultiplayerMatch.
 */
using UnityEngine;

public class MultiplayerMatchTypeSelectViewController : MatchTypeSelectViewController
{
    public Button casualMultiplayerButton = null;

    /// <summary>
    /// Base handlers go on first and come off last, so setup and cleanup mirror each other.
    /// </summary>
    protected override void ButtonSetup()
    {
        base.ButtonSetup();
        casualMultiplayerButton.OnTap += StartCasualGame;
    }

    protected override void ButtonCleanUp()
    {
        casualMultiplayerButton.OnTap -= StartCasualGame;
        base.ButtonCleanUp();
    }

    private void StartCasualGame(Button button)
    {
        Push(RootView.Instance.AppNavController.MultiplayerOpponentSelectViewController, delegate(ViewController vc)
        {
            OpponentSelectViewController opponentSelectVC = vc as OpponentSelectViewController;

            if (opponentSelectVC != null)
            {
                opponentSelectVC.match = new CasualMultiplayerMatch();
            }
        });
    }
}
