/// <summary>
/// Opens the help screen's two actions: a new tutorial match started through GameController, or the
/// rules page shown in a web view.
/// </summary>
public class GameSetupHelpViewController : ViewController {
    public Button TutorialButton;
    public Button RulesButton;

    public void Start() {
        TutorialButton.OnTap += ShowTutorial;
        RulesButton.OnTap += ShowRules;
    }
    
    // -------------------
    // Actions
    // -------------------

    public void ShowTutorial(Button button) {
        TutorialMatch match = new TutorialMatch();
        GameController.Instance.ShowGame(match);
    }
    
    public void ShowRules(Button button) {
        EtceteraWrapper.ShowWebPage("https://game-files.example/rules.html", false, false, "Rules");
    }
}
