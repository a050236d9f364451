/*
 * Drives the match list screen. It loads local AI matches and, for registered users, multiplayer
 * matches, then refreshes the table and sends taps on to the new-game, accept, resign and
 * clear-all flows. A refetch can start from the view appearing, the app resuming, the pull gesture
 * on mobile or the nav bar refresh button on web, and each of these goes through
 * FetchMatchesIfStale or FetchMatches. FetchMatches may load friends first and then calls
 * FetchMultiplayerMatches, whose callback stamps PullToRefresh.LastFetchTime, refreshes the table
 * and may offer a pending challenge. Each server action shows the Successometer and ends it with a
 * hide, timeout or failure, chosen from the response.
 */
using System;

using UnityEngine;

public class GameListViewController : ViewController {
    public GameListTableController TableController;
    public PullToRefresh PullToRefresh;

    /// <summary>
    /// Static, so it outlives any one instance of this controller. PostReloadPromptToAcceptMatch
    /// reads it after a successful multiplayer fetch and then clears it.
    /// </summary>
    public static string challengeMatchID = null;

    /// <summary>
    /// Set while a multiplayer fetch request is pending, so repeated refresh triggers are dropped
    /// until that request's callback runs.
    /// </summary>
    private bool _isFetching;
    /// <summary>
    /// True only between the WillShowBurgerMenu and DidShowBurgerMenu events, so ShowNewGame is
    /// ignored while the menu is opening.
    /// </summary>
    private bool _isShowingBurgerMenu;

    public void Start() {
        // A pull counts as a refresh only once the control's local y drops below this value. For
        // example, -51 triggers and -49 does not.
        PullToRefresh.YToRefresh = -50F;

        // Using Javascript messaging on Web.
        if (Global.Platform != Platform.Web) {
            PullToRefresh.RefreshTriggered += FetchMatches;
        }
    }

    public void OnEnable() {
        // These subscriptions are paired with the removals in OnDisable, so a disabled list stops
        // tracking the menu and never subscribes twice.
        RootView.Instance.WillShowBurgerMenu += WillShowBurgerMenuEventHandler;
        RootView.Instance.DidShowBurgerMenu += DidShowBurgerMenuEventHandler;
    }

    public void OnDisable() {
        RootView.Instance.WillShowBurgerMenu -= WillShowBurgerMenuEventHandler;
        RootView.Instance.DidShowBurgerMenu -= DidShowBurgerMenuEventHandler;
    }

    private void WillShowBurgerMenuEventHandler() {
        _isShowingBurgerMenu = true;
    }
    
    private void DidShowBurgerMenuEventHandler() {
        _isShowingBurgerMenu = false;
    }

    // -------------------
    // View Management
    // -------------------

    public override void ViewWillAppear() {
        base.ViewWillAppear();

        // Web
        if (Global.Platform == Platform.Web) {
            // Pull to refresh
            PullToRefresh.CachedGameObject.SetActive(false);

            // Nav Bar
            NavBar.RightContextButtonMode = NavBar.RightButtonModeType.Refresh;
            // On web the nav bar button replaces the hidden pull control as the manual refresh,
            // and it goes through the same staleness check.
            SetRightContextNavBarButtonAction(() => {
                FetchMatchesIfStale();
            });
        }

        // Mobile
        else if (Global.Platform == Platform.Mobile) {
            // Guests have no server matches to refresh, so the pull control is shown only to
            // registered users.
            PullToRefresh.CachedGameObject.SetActive(Session.Instance.IsRegisteredUser);
            SetPullToRefreshPosition();
        }
        
        SetRightNavBarButtonAction(() => {
            ShowNewGame();
        });
    }

    public override void ViewWillDisappear() {
        base.ViewWillDisappear();
        
        if (Global.Platform == Platform.Web) {
            // This clears the web refresh button and its action, so the next view does not inherit
            // them.
            NavBar.RightContextButtonMode = NavBar.RightButtonModeType.None;
            SetRightContextNavBarButtonAction(null);
        }
    }

    public override void ViewDidAppear(bool fromBackButton) {
        base.ViewDidAppear(fromBackButton);
        
        // NOTE: Necessary for unknown reasons to avoid a blank table
        DelayedLambda(.1F, () => {
            FetchMatchesIfStale();
            ShowAccountValuePromptIfNeeded();
        });
    }

    private void FetchMatchesIfStale() {
        // Only refetch after a certain amount of time.
        if (PullToRefresh.LastFetchTime != null) {
            // Age of the last completed multiplayer fetch. It is measured in local time, the same
            // clock that sets LastFetchTime.
            TimeSpan time = DateTime.Now - (DateTime)PullToRefresh.LastFetchTime;

            // For example, on mobile a fetch 45 s old is kept and one 61 s old is refetched. On
            // web the threshold is 5 s.
            int minSeconds = Global.Platform == Platform.Web ? 5 : 60;
            if (time.TotalSeconds > minSeconds) {
                FetchMatches();
            }
        }
        else {
            // No fetch has been recorded yet, so one is always made.
            FetchMatches();
        }
    }

    private void ShowAccountValuePromptIfNeeded() {
        // Only guests are prompted, and only until they respond.
        if (Session.Instance.IsRegisteredUser) {
            return;
        }

        if (LocalUser.Instance.ShouldShowAccountValuePrompt) {
            // Each answer sets the flag to false after its branch, so the prompt appears once
            // whichever way the guest responds.
            RootView.Instance.ShowAccountValuePrompt((AccountValuePrompt.ResponseAction response) => {
                if (response == AccountValuePrompt.ResponseAction.Signup) {
                    AnalyticsManager.Instance.TrackEvent(AnalyticsKey.PostTutorialSignUp);
                    Push(RootView.Instance.AppNavController.SignUpViewController);
                }
                else if (response == AccountValuePrompt.ResponseAction.Login) {
                    AnalyticsManager.Instance.TrackEvent(AnalyticsKey.PostTutorialLogin);
                    Push(RootView.Instance.AppNavController.LoginViewController);
                }
                else {
                    AnalyticsManager.Instance.TrackEvent(AnalyticsKey.PlayAsGuest);
                    Session.Instance.LoginAsGuest();
                }

                LocalUser.Instance.ShouldShowAccountValuePrompt = false;
            });
        }
    }

    // -------------------
    // Actions
    // -------------------

    public void ShowNewGame() {
        if (_isShowingBurgerMenu) {
            return;
        }

        if (Session.Instance.IsRegisteredUser) {
            Push(RootView.Instance.AppNavController.MultiplayerMatchTypeSelectViewController);
        }
        else {
            Push(RootView.Instance.AppNavController.SinglePlayerMatchTypeSelectViewController);
        }
    }

    /// <summary>
    /// This places the pull control relative to the screen height. For example, a screen height of
    /// 960 gives y = 480 + 60 - 22 = 518.
    /// </summary>
    private void SetPullToRefreshPosition() {
        // Get the screen height in points
        float y = ScreenManager.instance.screenSize.y / 2 + 60F - 22F;

        // Set the position
        PullToRefresh.CachedTransform.localPosition = new Vector3(PullToRefresh.CachedTransform.localPosition.x, y, PullToRefresh.CachedTransform.localPosition.z);
    }

    /// <summary>
    /// This is the shared refresh entry point. Guests only reload local AI matches and redraw the
    /// table, with no server request.
    /// </summary>
    public void FetchMatches() {
        // Load immediately available local matches
        LocalUser.Instance.LoadAIMatches();

        if (Session.Instance.IsRegisteredUser) {
            Successometer.Instance.Show("Loading...");
            if (Session.Instance.IsFacebookAuthed) {
                // Friends are loaded before matches. The response is not checked, so the matches
                // are fetched even when loading friends fails.
                LocalFacebookUser.Instance.FetchFriends((ModelResponse response) => {
                    // NOTE: Something weird happens when we have Successometer up and transition to another page, so we need to ensure this page is still active and this code is still relevant.
                     if (!Enabled) {
                        Successometer.Instance.Hide();
                        return;
                    }

                    FetchMultiplayerMatches();
                });
            }
            else {
                FetchMultiplayerMatches();
            }
        }
        else {
            TableController.Refresh();
        }
    }

    private void FetchMultiplayerMatches() {
        // Sometimes the request can take a while. If they pull Refresh again or quick press back + refresh, ignore the subsequent requests.
        if (_isFetching) {
            return;
        }
        _isFetching = true;

        LocalUser.Instance.FetchMultiplayerMatches((ModelResponse response) => {
            // The flag is cleared before the Enabled check, so a disabled page does not block
            // later fetches.
            _isFetching = false;

            // NOTE: Something weird happens when we have Successometer up and transition to another page, so we need to ensure this page is still active and this code is still relevant.
            if (!Enabled) {
                Successometer.Instance.Hide();
                return;
            }

            // The time is stamped whatever the result, so failed or timed-out attempts also reset
            // the staleness window.
            PullToRefresh.LastFetchTime = DateTime.Now;

            if (response.IsSuccess) {
                Successometer.Instance.Hide();
            }
            else if (response.IsTimeout) {
                Successometer.Instance.TimeoutAndHide();
            }
            else {
                Successometer.Instance.FailAndHide();
            }

            // The table is redrawn after every outcome, using whatever match data is loaded.
            TableController.Refresh();
            SetPullToRefreshPosition();

            // Show prompt to respond to match.
            if (response.IsSuccess) {
                // Short delay so post-action cell animates fully.
                DelayedLambda(.5F, () => {
                    PostReloadPromptToAcceptMatch();
                });
            }
        });
    }

    /// <summary>
    /// Unity calls this when the app is paused or resumed. Only resuming triggers a refresh, and it
    /// is limited by the same staleness check.
    /// </summary>
    public void OnApplicationPause(bool paused) {
        // Optimization to avoid fetching matches when switching app in order to use AdFreeIAPManager.
        if (AdFreeIAPManager.Instance.IsCurrentlyPurchasing) {
            return;
        }

        if (!paused) {
            // Only refetch after a certain amount of time.
            FetchMatchesIfStale();
        }
    }

    private void PostReloadPromptToAcceptMatch() {
        if (challengeMatchID == null) {
            return;
        }

        // Find the matching match
        MultiplayerMatch acceptMatch = null;
        // Only matches waiting on this user's turn are searched for the challenged uuid.
        foreach (Match match in TableController.MyTurnMatches) {
            MultiplayerMatch multiplayerMatch = match as MultiplayerMatch;
            if (multiplayerMatch != null && multiplayerMatch.uuid == challengeMatchID) {
                acceptMatch = multiplayerMatch;
                break;
            }
        }

        // Clear out for future page visits.
        challengeMatchID = null;

        if (acceptMatch != null) {
            PromptToAcceptMatch(acceptMatch);
        }
    }

    /// <summary>
    /// Button indexes are 0 for Decline, 1 for Accept and 2 for Decline and Mute. The match is
    /// accepted only for index 1.
    /// </summary>
    public void PromptToAcceptMatch(MultiplayerMatch match) {
        string title = "Challenge!";
        string message = "You've been challenged";

        // Guest games have no opponent.
        if (match.Opponent == null) {
            Alert.Instance.Show(title, message, "Decline", "Accept", delegate(int buttonIndex) {
                 // The response runs after a short delay rather than inside the alert callback.
                 AutoInstantiatingSingleton<CoroutineProxy>.Instance.DelayedLambda(.5F, () => {
                    bool accept = (buttonIndex == 1);
                    AcceptMatch(match, accept);
                });
            });
        }
        // Real opponent.
        else {
            title = match.Opponent.LongDisplayName;
            // With a real opponent the title becomes their name and the body the match type, and a
            // third button is added.
            message = string.Format("{0}", match.MatchType);
            Alert.Instance.Show(title, message, "Decline", "Accept", "Decline and Mute Player", delegate(int buttonIndex) {
                if (buttonIndex == 2) {
                    // NOTE: Without delayed lambda, the following alert request fails.
                    AutoInstantiatingSingleton<CoroutineProxy>.Instance.DelayedLambda(.25F, () => {
                        ShowDeclineAndMuteAlert(match);
                    });
                }
                else {
                    AutoInstantiatingSingleton<CoroutineProxy>.Instance.DelayedLambda(.5F, () => {
                        bool accept = (buttonIndex == 1);
                        AcceptMatch(match, accept);
                    });
                }
            });
        }
    }

    /// <summary>
    /// The generic message is used when the match has no opponent. Otherwise it names the opponent.
    /// </summary>
    public void AcknowledgeMatchQuit(MultiplayerMatch match) {
        string message = "The game was resigned.";
        if (match.Opponent != null) {
            message = string.Format("{0} resigned the game.", match.Opponent.ShortDisplayName);
        }

        string title = "Game Resigned";

        AcknowledgeMatchEndWithMessaging(title, message, match);
    }

    public void AcknowledgeMatchEndWithMessaging(string title, string message, MultiplayerMatch match) {
        Alert.Instance.Show(title, message, "OK", delegate(int buttonIndex) {
            DelayedLambda(.5F, () => {
                Successometer.Instance.Show("Loading...");
                // The server is told that the end has been seen, and the list is refetched only on
                // success.
                match.AcknowledgeMatchEnd((ModelResponse response) => {
                    if (response.IsSuccess) {
                        FetchMatches();
                        Successometer.Instance.Hide();
                    }
                    else if (response.IsTimeout) {
                        Successometer.Instance.TimeoutAndHide();
                    }
                    else {
                        Successometer.Instance.FailAndHide();
                    }

                });
            });
        });
    }

    // NOTE: If a multiplayer match, it should have been updated with latest selected rows and turn numbers.
    public void ShowGame(Match match) {
        // AI matches open at once, while multiplayer matches fetch their data before opening. Any
        // other Match subtype is ignored here.
        if (match is AIMatch) {
            GameController.Instance.ShowGame((AIMatch)match);
        }
        else if (match is MultiplayerMatch) {
            GameController.Instance.FetchMatchDataAndShowGame((MultiplayerMatch)match);
        }
    }

    public void DeleteAllCompletedMatches() {
        // Index 1 is the OK button, and any other index does nothing.
        Alert.Instance.Show("Clear All Games?", "Are you sure you want to clear all your completed games?", "Cancel", "OK", (int index) => {
            if (index == 1) {
                Successometer.Instance.Show("Loading...");
                LocalUser.Instance.HideAllCompletedMultiplayerMatches((ModelResponse response) => {
                    if (response.IsSuccess) {
                        Successometer.Instance.Hide();
                        FetchMatches();
                    }
                    else if (response.IsTimeout) {
                        Successometer.Instance.TimeoutAndHide();
                    }
                    else {
                        Successometer.Instance.FailAndHide();
                    }
                });
            }
        });
    }

    // -------------------
    // Shared
    // -------------------

    private void AcceptMatch(MultiplayerMatch match, bool accept) {
        // Make request for current game data.
        Successometer.Instance.Show("Loading...");
        // Accept and decline share this one request. Only a successful accept opens the game, and
        // a successful decline refetches the list.
        match.Accept(accept, (ModelResponse response) => {
            if (response.IsSuccess) {
                if (accept) {
                    // If accepting, go directly into the match.
                    ShowGame(match);
                }
                else {
                    // If denying, update table.
                    FetchMatches();

                    Successometer.Instance.SucceedAndHide();
                }
            }
            else if (response.IsTimeout) {
                Successometer.Instance.TimeoutAndHide();
            }
            else {
                Successometer.Instance.FailAndHide();
            }
        });
    }

    private void ShowDeclineAndMuteAlert(MultiplayerMatch match) {
        // Cancel (index 0) reopens the challenge prompt after a delay, so the user can go back and
        // forth between the two alerts.
        Alert.Instance.Show("Are you sure?", "We will hide their name, disable chat, and block future challenges between you.", "Cancel", "Mute!", delegate(int buttonIndex) {
            if (buttonIndex == 0) {
                // Back to prompt
                AutoInstantiatingSingleton<CoroutineProxy>.Instance.DelayedLambda(.25F, () => {
                    PromptToAcceptMatch(match);
                });
            }
            else {
                // Blocking the opponent is what declines and mutes. The list is refetched whatever
                // the block request returns.
                match.Opponent.Block((ModelResponse response) => {
                    FetchMatches();
                });
            }
        });
    }
}
