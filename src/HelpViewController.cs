/*
 * Help screen whose four buttons start a new tutorial match or open the rules, FAQ or privacy
 * pages in a web view. The FAQ address comes from Global, while the other two are fixed strings.
 */
using UnityEngine;

public class HelpViewController : ViewController {
    public Button TutorialButton;
    public Button RulesButton;
    public Button FAQButton;
    public Button PrivacyButton;

    // -------------------
    // MonoBehaviour
    // -------------------

    public void Start() {
        TutorialButton.OnTap += ShowTutorial;
        RulesButton.OnTap += ShowRules;
        FAQButton.OnTap += ShowFAQ;
        PrivacyButton.OnTap += ShowPrivacy;
    }

    // -------------------
    // Actions
    // -------------------

    public void ShowTutorial(Button button) {
        GameController.Instance.ShowGame(new TutorialMatch());
    }
    
    public void ShowRules(Button button) {
        EtceteraWrapper.ShowWebPage("https://game-files.example/rules.html", false, false, "Rules");
    }

    public void ShowFAQ(Button button) {
        EtceteraWrapper.ShowWebPage(Global.FAQURL, false, false, "FAQ");
    }

    public void ShowPrivacy(Button button) {
        EtceteraWrapper.ShowWebPage("https://static-files.example/legal/tos.html", false, false, "Privacy");
    }
}
