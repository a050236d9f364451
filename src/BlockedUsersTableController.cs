/*
 * Feeds the muted-player list into a one-section table. BlockedUsersViewController assigns
 * blockedUsers and calls Refresh, and each row then gets a cell showing that player's long display
 * name. Tapping a row asks for confirmation before handing the user to
 * BlockedUsersViewController.UnblockUser. A null list gives zero rows.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class BlockedUsersTableController : TableController
{
	public BlockedUserTableCell cellPrefab;
	public GameObject HeaderPrefab;
	public List<User> blockedUsers;

	private BlockedUsersViewController _viewController;
	
	public override void Awake()
	{
		base.Awake();
		// Expects BlockedUsersViewController on the same GameObject; the unblock requests are sent
		// through it.
		_viewController = GetComponent<BlockedUsersViewController>();
	}
	
	public void Refresh()
	{
		ReloadData();
	}


	protected override int NumberOfSections()
	{
		return 1;
	}
	
	protected override int NumberOfRowsInSection(int section)
	{
		if (blockedUsers != null) {
			return blockedUsers.Count;
		}
		return 0;
	}
	
	protected override float HeightForHeader(int section)
	{
		return 40.0f;
	}
	
	protected override float HeightForFooter(int section)
	{
		return 8.0f;
	}

	protected override GameObject Header(int section)
	{
		return HeaderPrefab;
	}
	
	protected override void ConfigureHeader(GameObject header, int section)
	{
		GameListHeader gameListHeader = header.GetComponent<GameListHeader>();
		if (gameListHeader != null)
		{
			gameListHeader.titleLabel.text = "Tap to Unmute";
		}
	}
	
	protected override float HeightForCell(TableIndex index)
	{
		return OpponentTableCell.HeightForMode(SkinnedTableCell.ModeForRow(index.Row, NumberOfRowsInSection(index.Section)));
	}
	
	protected override TableCell CellPrefabForReuseId(int reuseId)
	{
		return cellPrefab;
	}

	protected override int CellReuseIdForIndex(TableIndex index)
	{
		// A single reuse id means every row is built from cellPrefab.
		return 0;
	}

	protected override void ConfigureCell(TableCell c, TableIndex index)
	{
		
		User user = UserForIndex(index);
		if (user == null) {
			return;
		}
		
		BlockedUserTableCell friendCell = c as BlockedUserTableCell;
		if (friendCell == null) {
			return;
		}
		
		friendCell.Name = user.LongDisplayName;
		
		// The closure captures the row index, not the user, so the user is looked up again when
		// the row is tapped.
		friendCell.CellPressed = delegate {
			PromptForUnblockingUser(index);
		};
		
		friendCell.SetModeForRow(index.Row, NumberOfRowsInSection(index.Section));
	}
	
	private void PromptForUnblockingUser(TableIndex index)
	{
		Alert.Instance.Show("Unmute player?", "This will reveal their username, allow chat, and let them challenge you to new games.", "Cancel", "Unmute!", delegate(int buttonIndex) {
			if (buttonIndex == 1) {
				// The user is read again at confirm time; if the list has changed, this may be a
				// different user or null.
				_viewController.UnblockUser(UserForIndex(index));
			}
		}, false);
	}

	private User UserForIndex(TableIndex index) {
		// Rows past the end of the list give null, and ConfigureCell then leaves that cell
		// untouched.
		if (blockedUsers != null && index.Row < blockedUsers.Count) {
			return blockedUsers[index.Row];
		} else {
			return null;
		}
	}
}
