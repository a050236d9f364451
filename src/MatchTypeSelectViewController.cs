/*
 * Match type menu offering Blitz, single player against the computer, and the tutorial. On Start
 * it asks the server once whether Blitz is available and stores the answer in two flags. A Blitz
 * tap shows a loading overlay and polls those flags every frame in a coroutine until the reply has
 * arrived. If Blitz is available, the player gets the pending challenge prompt or opponent
 * selection; if not, an alert, and the button is disabled when the reply lands while the screen is
 * enabled. Tap handlers are attached on each appearance and removed on disappearance, so they do
 * not pile up.
 */
using System.Collections;
using UnityEngine;

public class MatchTypeSelectViewController : ViewController
{
    public Button blitzMultiplayerButton = null;
    public Button singlePlayerButton = null;
    public Button tutorialButton = null;

    /// <summary>
    /// Written only by the availability callback. The wait coroutine polls the first flag and
    /// branches on the second, which stays false unless the server reports the service as
    /// available.
    /// </summary>
    private bool _hasCheckedBlitzAvailability = false;
    private bool _isBlitzAvailable = false;

    #region Lifecycle
    /// <summary>
    /// Start runs once per component, so availability is fetched once and not on every appearance.
    /// </summary>
    public virtual void Start()
    {
        CheckBlitzAvailability();
    }

    public override void ViewWillAppear()
    {
        base.ViewWillAppear();
        ButtonSetup();
    }

    public override void ViewDidDisappear()
    {
        // Handlers are removed before the base call, the reverse of the order used on appearance.
        ButtonCleanUp();
        base.ViewDidDisappear();
    }

    protected virtual void ButtonSetup()
    {
        blitzMultiplayerButton.OnTap += StartBlitzGame;
        singlePlayerButton.OnTap += StartSinglePlayerGame;
        tutorialButton.OnTap += StartTutorialGame;
    }

    protected virtual void ButtonCleanUp()
    {
        blitzMultiplayerButton.OnTap -= StartBlitzGame;
        singlePlayerButton.OnTap -= StartSinglePlayerGame;
        tutorialButton.OnTap -= StartTutorialGame;
    }
    #endregion

    private void CheckBlitzAvailability()
    {
        System.Action<LanroRia.JsonResponse> callback = delegate(LanroRia.JsonResponse response)
        {
            // A reply that arrives while the screen is disabled is still read, so a Blitz tap
            // waiting on it goes on; only the button is left alone then.
            ModelResponse modelResponse = new ModelResponse(response as LanroRia.Response);
            _hasCheckedBlitzAvailability = true;

            // A failed reply, or one without the key, still sets the checked flag and leaves
            // availability false, so a waiting tap shows the unavailable alert.
            if (modelResponse.IsSuccess && response.Data != null && response.Data.ContainsKey("available"))
            {
                _isBlitzAvailable = (bool) response.Data["available"];
            }

            if (Enabled && _isBlitzAvailable == false)
            {
                DisableBlitzAvailability();
            }
        };

        LanroRia.GetRequest request = new LanroRia.GetRequest("blitz/available", null);

        LanroRia.Client.MakeRequest(request, callback);
    }

    /// <summary>
    /// Each tap starts its own coroutine, and every tap made before the reply waits for it.
    /// </summary>
    protected void StartBlitzGame(Button button)
    {
        StartCoroutine(WaitForBlitzAvailability());
    }

    /// <summary>
    /// The setup screen receives a new AIMatch, which it treats as AI mode.
    /// </summary>
    protected void StartSinglePlayerGame(Button button)
    {
        Push(RootView.Instance.AppNavController.MatchSetupViewController, delegate(ViewController vc)
        {
            MatchSetupViewController matchSetupVC = vc as MatchSetupViewController;

            if (matchSetupVC != null)
            {
                matchSetupVC.match = new AIMatch();
            }
        });
    }

    protected void StartTutorialGame(Button button)
    {
        GameController.Instance.ShowGame(new TutorialMatch());
    }

    /// <summary>
    /// Yields once per frame until the availability callback has run, then hides the overlay and
    /// branches on the stored result.
    /// </summary>
    private IEnumerator WaitForBlitzAvailability()
    {
        Successometer.Instance.Show("Loading");

        while (!_hasCheckedBlitzAvailability)
        {
            yield return null;
        }

        Successometer.Instance.Hide();

        if (_isBlitzAvailable == true)
        {
            DetermineCorrectBlitzView();
        }
        else
        {
            Alert.Instance.Show("Blitz Unavailable", 
                                "Blitz is currently unavailable. Please try again later.", 
                                "OK",
                                delegate(int buttonIndex) { },
                                false);
        }
    }

    /// <summary>
    /// A pending challenge is offered first; without one, the player goes on to choose an opponent.
    /// </summary>
    private void DetermineCorrectBlitzView()
    {
        if (LocalUser.Instance.HasPendingBlitzMatch)
        {
            Alert.Instance.Show("Blitz Challenge", "You have a pending blitz challenge!", "Decline", "Accept",
                delegate(int buttonIndex)
                {
                    // Button index 1 is "Accept"; the matching screen picks up the pending match ID.
                    if (buttonIndex == 1)
                    {
                        BlitzMultiplayerMatch match = new BlitzMultiplayerMatch();
                        GoToBlitzOrShowAd(match);
                    }
                    else
                    {
                        DeclineMatch();
                    }
                },
                false);
        }
        else
        {
            GoToBlitzOpponentSelectView();
        }
    }

    /// <summary>
    /// Same rule as on the setup screen: an ad-free session or an earned video reward skips the ad.
    /// </summary>
    private void GoToBlitzOrShowAd(BlitzMultiplayerMatch match)
    {
        if (Session.Instance.IsAdFree || AppController.Instance.videoRewardsManager.HasEarnedReward)
        {
            GoToBlitzMatchingView(match);
        }
        else
        {
            GoToPrepareVideoAdView(match);
        }
    }

    private void GoToBlitzMatchingView(BlitzMultiplayerMatch match)
    {
        Push(RootView.Instance.AppNavController.BlitzMatchingViewController, delegate(ViewController vc)
        {
            BlitzMatchingViewController blitzMatchingVC = vc as BlitzMatchingViewController;

            if (blitzMatchingVC != null)
            {
                blitzMatchingVC.match = match;
            }
        });
    }
    
    private void GoToPrepareVideoAdView(BlitzMultiplayerMatch match)
    {
        Push(RootView.Instance.AppNavController.PrepareVideoAdViewController, delegate(ViewController vc)
        {
            PrepareVideoAdViewController prepVideoAdVC = vc as PrepareVideoAdViewController;

            if (prepVideoAdVC != null)
            {
                prepVideoAdVC.match = match;
            }
        });
    }
    
    /// <summary>
    /// Guests get the single-player Blitz opponent screen and signed-in users the multiplayer one;
    /// either one receives a fresh BlitzMultiplayerMatch.
    /// </summary>
    private void GoToBlitzOpponentSelectView()
    {
        ViewController vc = null;

        if (Session.Instance.IsGuest)
        {
            vc = RootView.Instance.AppNavController.SinglePlayerBlitzOpponentSelectViewController;
        }
        else
        {
            vc = RootView.Instance.AppNavController.MultiplayerOpponentSelectViewController;
        }

        Push(vc, delegate(ViewController vc2)
        {
            OpponentSelectViewController opponentSelectVC = vc2 as OpponentSelectViewController;

            if (opponentSelectVC != null)
            {
                opponentSelectVC.match = new BlitzMultiplayerMatch();
            }
        });
    }

    /// <summary>
    /// Greys the button and drops its tap handler. The later removal in ButtonCleanUp has no
    /// effect, since removing a delegate that is not subscribed does nothing.
    /// </summary>
    private void DisableBlitzAvailability()
    {
        blitzMultiplayerButton.State = Button.StateType.Disabled;
        blitzMultiplayerButton.OnTap -= StartBlitzGame;
    }

    /// <summary>
    /// The decline reply is ignored, and the pending ID is cleared at once without waiting for it.
    /// </summary>
    private void DeclineMatch()
    {
        BlitzMultiplayerMatch match = new BlitzMultiplayerMatch();
        match.uuid = LocalUser.Instance.BlitzPendingMatchID;

        match.DeclineMatch(delegate(ModelResponse response) { });

        LocalUser.Instance.BlitzPendingMatchID = null;
    }
}
