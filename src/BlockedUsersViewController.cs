/*
 * Screen that lists muted players. When it appears other than through back, it loads the list from
 * the server at most once a minute, hands it to BlockedUsersTableController and shows a
 * placeholder message when the list is empty. UnblockUser, called from the table, unblocks one
 * player and reloads the list, with Successometer showing progress, timeout or failure.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BlockedUsersViewController : ViewController
{
	public GameObject emptyListCell;
	public Label emptyListCellLabel;
	private BlockedUsersTableController _tableController;
	/// <summary>
	/// It starts at DateTime's default value, so the first visit always fetches; it is set only on
	/// success, so a failed load can be retried at once.
	/// </summary>
	private DateTime _lastFetchTime;
	
	public void Awake() {
		_tableController = CachedGameObject.GetComponent<BlockedUsersTableController>();
	}

	public override void ViewWillAppear()
	{
		base.ViewWillAppear();
		
	}

	public override void ViewDidAppear(bool fromBackButton)
	{
		base.ViewDidAppear(fromBackButton);
		if (!fromBackButton) {
			FetchBlockedUsersIfAllowed();
		}
		
	}
	
	public override void ViewDidDisappear()
	{
		base.ViewDidDisappear();
	}

	private void FetchBlockedUsersIfAllowed()
	{
		// For example, 30 seconds after a successful load TotalMinutes is 0.5, below 1, so the
		// fetch is skipped.
		if ((DateTime.Now - _lastFetchTime).TotalMinutes < 1) {
			return;
		}
		
		FetchBlockedUsers();
	}
	
	private void FetchBlockedUsers()
	{
		Successometer.Instance.Show("Loading...");
		User.FetchBlockedPlayers(delegate(ModelResponse response, List<User> blockedUsers) {
			if (response.IsSuccess) {
				_lastFetchTime = DateTime.Now;
				Successometer.Instance.Hide();
				_tableController.blockedUsers = blockedUsers;
				_tableController.Refresh();
				HandleEmptyListCell(blockedUsers);
			} else if (response.IsTimeout) {
				Successometer.Instance.TimeoutAndHide();
			} else {
				Successometer.Instance.FailAndHide();
			}
		});
	}

	private void HandleEmptyListCell(List<User> blockedUsers)
	{
		if (IsBlockedUsersListEmptyOrNull(blockedUsers)) 
		{
			emptyListCell.SetActive(true);
			emptyListCellLabel.text = "You haven't muted any players. If you do you can always unmute them here.";
		}
		else
		{
			emptyListCell.SetActive(false);
		}
	}

	private bool IsBlockedUsersListEmptyOrNull(List<User> blockedUsers)
	{
		if (blockedUsers == null || blockedUsers.Count <= 0)
		{
			return true;
		}
		else
			return false;
	}

	public void UnblockUser(User user)
	{
		Successometer.Instance.Show("Unmuting...");
		user.Unblock(delegate(ModelResponse response) {
			if (response.IsSuccess) {
				Successometer.Instance.Hide();
				// The reload calls FetchBlockedUsers directly, so the one-minute limit does not
				// delay it.
				FetchBlockedUsers();
			} else if (response.IsTimeout) {
				Successometer.Instance.TimeoutAndHide();
			} else {
				Successometer.Instance.FailAndHide();
			}
		});
	}
	
}
