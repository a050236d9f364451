/*
 * Screen for choosing a Facebook friend, or a random opponent, for a multiplayer match. When it
 * appears it sets up the navbar sort toggle and the button handlers, and it removes them again
 * when it disappears. On a forward appearance it loads friends in stages: a network check, a
 * throttle, a permission check, a fetch of friend IDs, and then a fetch of the matching users,
 * which are handed to the table and reloaded. Each stage shows or hides the loading indicator and,
 * where it applies, the no-friends cell or the needs-permissions cell. Picking a friend or Play
 * Now pushes the match setup screen and writes the opponent into the shared match object before
 * handing it over.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FacebookFriendsViewController : ViewController
{	
	/// <summary>
	/// The concrete type of this match decides between the casual and blitz navbar layouts.
	/// StartGame and PlayRandomMatch change this same instance and pass it on.
	/// </summary>
	[HideInInspector]
	public MultiplayerMatch match;
	
	public FacebookFriendsTableController tableController;
	
	public GameObject noFriendsListCell;
	public GameObject needsPermissionsCell;
	
	public Button inviteButton;
	public Button playNowButton;
	
	/// <summary>
	/// Holds the time of the last successful user fetch. It starts at DateTime.MinValue, so the
	/// first fetch is never throttled.
	/// </summary>
	private DateTime _lastFetchTime;
	
	private bool IsBlitzFlow
	{
		get
		{
			return match is BlitzMultiplayerMatch;
		}
	}
	
	private bool IsCasualFlow
	{
		get
		{
			return match is CasualMultiplayerMatch;
		}
	}
	
    public override void ViewWillAppear()
	{
		base.ViewWillAppear();
		LayoutInviteButton();

		noFriendsListCell.SetActive(false);
		needsPermissionsCell.SetActive(false);
		
		SetFacebookTogglesInNavbar();		
		// Each appearance resets to Online sorting, which matches the toggle being reset to state
		// 0 in SetFacebookTogglesInNavbar.
		tableController.sortType = FacebookFriendsTableController.SortType.Online;
		
		// These handlers are removed in ViewDidDisappear. That pairing keeps repeated appearances
		// from stacking duplicate handlers.
		inviteButton.OnTap += InviteFriends;
		playNowButton.OnTap += PlayRandomMatch;
	}
	
	public override void ViewDidAppear(Boolean fromBackButton)
	{
		base.ViewDidAppear(fromBackButton);
	
		// Coming back via the back button keeps the current list instead of fetching again.
		if (!fromBackButton)
		{
			FetchFacebookFriends();
		}
	}
	
	public override void ViewDidDisappear()
	{
		base.ViewDidDisappear();
		
		AppNavBar navBar = NavBar as AppNavBar;
        if (navBar != null)
        {
            // Undoes SetFacebookTogglesInNavbar by restoring the logo, hiding the toggle and
            // unsubscribing from it.
            navBar.SetLogoMode(AppNavBar.LogoMode.Domino);
            navBar.facebookFriendsToggle.gameObject.SetActive(false);
            navBar.facebookFriendsToggle.OnToggleChanged -= SortToggleChanged;
        }
		
		inviteButton.OnTap -= InviteFriends;
		playNowButton.OnTap -= PlayRandomMatch;
	}
  
	void LayoutInviteButton()
	{
		AppNavBar navBar = NavBar as AppNavBar;
        
        if (navBar != null)
        {
			// A match that is neither casual nor blitz leaves the right button mode as it was.
			if (IsCasualFlow)
			{
				navBar.RightButtonMode = global::NavBar.RightButtonModeType.Invite;
				// InviteFriends does not use its button argument, so null is passed.
				SetRightNavBarButtonAction(() => InviteFriends(null));                
			}
			else if (IsBlitzFlow)
			{
				navBar.RightButtonMode = global::NavBar.RightButtonModeType.None;
			}
		}
		
	}

    private void FetchFacebookFriends()
    {
        if (!NetworkUtility.IsNetworkReachable())
        {
            // Pressing the alert's button navigates back, and nothing is fetched.
            Alert.Instance.Show("Network Unavailable", "You are not currently able to connect to the internet", "OK",
                (int buttonIndex) =>
                {
                    Back();
				}, false);
            return;
        }
		
		// Requests within 3 seconds of the last successful fetch are ignored. For example, a fetch
		// succeeds at 12.0 s and a retry at 14.5 s gives 2.5 < 3, so it returns. This return comes
		// before the cells are cleared, so the current list stays on screen.
		if ((DateTime.Now - _lastFetchTime).TotalSeconds < 3.0)
		{
			return;
		}
		
		noFriendsListCell.SetActive(false);
		needsPermissionsCell.SetActive(false);
        Successometer.Instance.Show("Loading...");
		
		HasFacebookFriendPermissions((bool hasPermission, FacebookPermission.PermissionState state) =>
		{
			// The flow continues only when the state is Granted. A missing permission, a None
			// state, or the Denied state handled below all hide the loader and show the permission
			// cell instead of fetching.
			if (!hasPermission || state == FacebookPermission.PermissionState.None)
			{
				Successometer.Instance.Hide();
				needsPermissionsCell.SetActive(true);
                return;
			}
			
			if (state == FacebookPermission.PermissionState.Denied)
			{
				Successometer.Instance.Hide();
				needsPermissionsCell.SetActive(true);
                return;
			}

			LocalFacebookUser.Instance.FetchFriends((ModelResponse fetchFriendsResponse) =>
			{
				if (fetchFriendsResponse.IsSuccess)
				{
					// A successful fetch with no friend IDs shows the no-friends cell.
					// _lastFetchTime is not updated here, so a retry is not throttled.
					if (LocalFacebookUser.Instance.FriendsFacebookIDs.Count == 0)
                    {
                        Successometer.Instance.Hide();
                        noFriendsListCell.SetActive(true);
                    }
                    else
                    {
                        // Only the dictionary's values are kept. The ConnectedUsers setter then
                        // splits and sorts them before ReloadData redraws.
                        User.FetchUsersByFacebookIDs(LocalFacebookUser.Instance.FriendsFacebookIDs,
                            (ModelResponse fetchUsersResponse, Dictionary<string, User> usersDict) =>
                            {
                                if (fetchUsersResponse.IsSuccess)
                                {
                                    Successometer.Instance.Hide();
									
									// This is the only place the throttle time is recorded, so
									// failed or empty fetches can be retried at once.
									_lastFetchTime = DateTime.Now;
									
									List<User> usersList = new List<User>(usersDict.Values);
									// The list is assigned before ReloadData so that section
									// contents are recomputed before the table redraws.
									tableController.ConnectedUsers = usersList;
                                    tableController.ReloadData();
                                }
                                else if (fetchUsersResponse.IsTimeout)
                                {
                                    Successometer.Instance.TimeoutAndHide();
                                }
                                else
                                {
                                    Successometer.Instance.FailAndHide();
                                }
                            }
                        );
                    }
				}
				else if (fetchFriendsResponse.IsTimeout)
				{
					Successometer.Instance.TimeoutAndHide();
				}
				else
				{
					Successometer.Instance.FailAndHide();
				}
			});
		});
    }
	
	/// <summary>
	/// If friend IDs are already cached, permission is reported as granted without asking Facebook,
	/// and completion runs synchronously. Otherwise the first "user_friends" entry decides the
	/// result: Granted gives (true, Granted), Denied gives (true, Denied), and any other state
	/// gives (true, None). A failed request, an empty list or a missing entry gives (false, None).
	/// </summary>
	private void HasFacebookFriendPermissions( Action<bool, FacebookPermission.PermissionState> completion)
	{
		if (LocalFacebookUser.Instance.FriendsFacebookIDs == null || LocalFacebookUser.Instance.FriendsFacebookIDs.Count == 0)
		{
			LocalFacebookUser.Instance.FetchPermissions((ModelResponse response, List<FacebookPermission> permissions) =>
			{
				if (!response.IsSuccess)
				{
					completion( false, FacebookPermission.PermissionState.None );
					return;
				}
				
				if (permissions == null || permissions.Count == 0)
				{
					completion( false, FacebookPermission.PermissionState.None );
					return;
				}
				
				foreach (FacebookPermission p in permissions)
				{
					if (p.name == "user_friends")
					{
						if (p.state == FacebookPermission.PermissionState.Granted)
						{
							completion(true, FacebookPermission.PermissionState.Granted);
							return;
						}
						else if (p.state == FacebookPermission.PermissionState.Denied)
						{
							completion(true, FacebookPermission.PermissionState.Denied);
							return;
							
						}
						else
						{
							completion(true, FacebookPermission.PermissionState.None);
							return;
						}
					}																											
				}
				
				completion( false, FacebookPermission.PermissionState.None );
			});
		}
		else
		{
			completion(true, FacebookPermission.PermissionState.Granted);
		}
    }
	
    private void UpdateFacebookPermissions(Button button)
    {
        // The login flow passes true as the second argument. On success it refetches friends,
        // which the 3 second throttle can still skip; a cancellation only hides the loader, and
        // any other failure shows the fail state.
        Successometer.Instance.Show("Loading...");

        FacebookManager.Login((ModelResponse response, bool wasCancelled) =>
        {
            if (response.IsSuccess)
            {
                Successometer.Instance.Hide();
				FetchFacebookFriends();
            }
            else if (wasCancelled)
            {
                Successometer.Instance.Hide();
            }
            else
            {
                Successometer.Instance.FailAndHide();
            }
        }, true);
    }
	
	public void StartGame(User opponent)
	{
		// A null opponent is ignored and nothing is pushed.
		if (opponent == null)
		{
			return;
		}
		
		Push(RootView.Instance.AppNavController.MatchSetupViewController, (ViewController vc) =>
		{
			MatchSetupViewController matchSetupViewController = vc as MatchSetupViewController;
			if (matchSetupViewController != null)
			{
				// The match is only changed once the pushed controller turns out to be a
				// MatchSetupViewController; otherwise the match is left as it was.
				match.isRandom = false;
				match.opponentParticipant = new Participant(opponent);
				matchSetupViewController.match = match;
			}
		});
	}
	
    public void InviteFriends(Button button)
	{
        // When the network is unreachable this returns silently, unlike FetchFacebookFriends,
        // which shows an alert.
        if (!NetworkUtility.IsNetworkReachable())
        {
            return;
        }
		SocialSharing.InviteViaFacebook(null);
	}
	
	public void PlayRandomMatch(Button button)
	{
		Push(RootView.Instance.AppNavController.MatchSetupViewController, (ViewController vc) =>
		{
			MatchSetupViewController matchSetupViewController = vc as MatchSetupViewController;
			if (matchSetupViewController != null)
			{
				match.isRandom = true;
				// A random match gets a Participant built without a user.
				match.opponentParticipant = new Participant();
				matchSetupViewController.match = match;
			}
		});
	}	

	private void SetFacebookTogglesInNavbar()
	{
		AppNavBar navBar = NavBar as AppNavBar;
		if (navBar != null)
		{
			navBar.SetLogoMode(AppNavBar.LogoMode.None);
			navBar.facebookFriendsToggle.gameObject.SetActive(true);
			// This subscription is removed in ViewDidDisappear.
			navBar.facebookFriendsToggle.OnToggleChanged += SortToggleChanged;
		
			// State 0 selects the Online sort, matching the sortType set in ViewWillAppear.
			navBar.facebookFriendsToggle.State = 0;
		}
	}
	
	private void SortToggleChanged(Toggle toggle, int selected)
	{
		// The selected index is cast directly to SortType, so the toggle's order must follow the
		// enum. ReloadData is needed because sortType only changes which list each section reads.
		tableController.sortType = (FacebookFriendsTableController.SortType)selected;
		tableController.ReloadData();
	}
}
