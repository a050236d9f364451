/*
 * Opens an opponent view for an invite carried in a Branch deep link. The check runs on login, on
 * sign-up and on the InviteReceivedFromBranch notification, with all three subscribed in Start and
 * removed in OnDestroy. When the link metadata holds "fc_player_uuid", the user is fetched, stored
 * and offered as a casual match.
 */
using UnityEngine;
using System.Linq;
using com.branchmetrics;

public class InviteSchemeHandler : BehaviourBase
{
	void Start()
	{
		Session.Instance.DidLogin += CheckForInvite;
		Session.Instance.DidSignUp += CheckForInvite;
		NotificationCenter.Instance.AddListener(CheckForInvite, NotificationType.InviteReceivedFromBranch);
	}

	void OnDestroy()
	{
		Session.Instance.DidLogin -= CheckForInvite;
		Session.Instance.DidSignUp -= CheckForInvite;
		NotificationCenter.Instance.RemoveListener(CheckForInvite, NotificationType.InviteReceivedFromBranch);
	}

	/// <summary>
	/// The session events pass no notification, so they come through this overload.
	/// </summary>
	void CheckForInvite()
	{
		CheckForInvite(null);
	}

	/// <summary>
	/// Returns without effect when there is no deep link, when its metadata is empty or when the
	/// key is absent.
	/// </summary>
	void CheckForInvite(Notification note)
	{
		BranchUniversalObject linkProps = BranchIOHandler.DeepLink;
		if (linkProps != null)
		{
			if (linkProps.metadata.Any())
			{
				string uuid = string.Empty;
				if (linkProps.metadata.TryGetValue("fc_player_uuid", out uuid))
				{
					ShowOpponentForUUID(uuid);
				}
			}
		}
	}

	void ShowOpponentForUUID(string uuid)
	{
		var user = new User();
		// The user is stored and shown only when the fetch succeeds and the fetched user has a
		// UUID; failures are dropped.
		user.FetchByUUID(uuid, (response)=>{
			if (response.IsSuccess && user.HasUUID)
			{
				User.AddOrUpdateUser(user);
				GoToOpponentStatsView(user);
			}
		});
	}

	void GoToOpponentStatsView(User user)
	{
		var match = new CasualMultiplayerMatch(user);
		// In game, the match is posted as a notification for listeners to handle. Otherwise the
		// opponent view is pushed after one second, and Match is set only if the pushed controller
		// really is an OpponentViewController.
		if (RootView.Instance.isInGame)
		{
			NotificationCenter.Instance.PostNotification(NotificationType.InviteReceivedInGame, match);
		}
		else
		{
			CoroutineProxy.Instance.DelayedLambda(1.0f, ()=>{
				RootView.Instance.AppNavController.Push(RootView.Instance.AppNavController.OpponentViewController, true, (vc)=>{
					var opponentview = vc as OpponentViewController;
					if (opponentview != null)
					{
						opponentview.Match = match;
					}
				});
			});
		}
	}
}
