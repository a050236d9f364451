/*
 * Table data source for the previous-opponents list. Its layout depends on cellType and sortType,
 * which the view controller sets. Assigning Opponents re-sorts and reloads. With Blitz cells and
 * Online sort, the list splits into online and offline sublists shown in sections 0 and 1. In
 * every other combination only section 2 has rows, holding the full list. Three sections are
 * always reported, and empty ones return zero rows. Cell taps are forwarded to the
 * PreviousOpponentsViewController on the same GameObject.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PreviousOpponentsTableController : TableController
{
	public UserTableCell statsTableCell;
	public UserTableCell facebookTableCell;

	public GameObject headerPrefab;
	public GameObject blitzHeaderPrefab;
	
	/// <summary>
	/// Hidden from the inspector because the view controller assigns both before data arrives.
	/// </summary>
	[HideInInspector] public SortType sortType;
	[HideInInspector] public CellType cellType;

	private List<User> _onlineOpponents;
	private List<User> _offlineOpponents;
	
	/// <summary>
	/// Values double as section indices 0, 1 and 2; NumberOfSections (3) is the section count.
	/// </summary>
	private enum UserSection
	{
		Online,
		Offline,
		Opponents,
		NumberOfSections
	}
	
	public enum CellType
	{
		Casual,
		Blitz
	}

	public enum SortType
	{
		Online,
		GamesPlayed,
		Alphabetical
	}
	
	#region Opponents List
	
	List<User> _opponents;
	/// <summary>
	/// The setter always calls Refresh, even for the same list. The reference is kept, so
	/// GamesPlayed and Alphabetical sorts reorder the caller's list itself.
	/// </summary>
	public List<User> Opponents
	{
		get => _opponents;
		set
		{
			_opponents = value;
			Refresh();
		}
	}

	#endregion

	private PreviousOpponentsViewController _viewController;
	
	public override void Awake()
	{
		base.Awake();
		_viewController = GetComponent<PreviousOpponentsViewController>();
	}

	#region Refresh & table sorting
	
	public void Refresh()
	{
		SortOpponents();
		ReloadData();
	}

	private void SortOpponents()
	{
		// Clearing the sublists makes UsersForSection return null, which the row count turns into
		// 0.
		if (_opponents == null || _opponents.Count == 0)
		{
			_onlineOpponents = null;
			_offlineOpponents = null;
			return;
		}
		
		CreateOnlineAndOfflineLists();
		SortAllLists();
	}

	private void CreateOnlineAndOfflineLists()
	{
		_onlineOpponents = new List<User>();
		_offlineOpponents = new List<User>();
			
		for (int i = 0; i < _opponents.Count; i++)
		{
			User opp = _opponents[i];
			// Null entries are left out of the sublists but stay in _opponents.
			if (opp == null) continue;
			
			// Any status other than Offline counts as online.
			if (opp.onlineStatus == User.OnlineStatus.Offline)
			{
				_offlineOpponents.Add(opp);						
			}
			else
			{
				_onlineOpponents.Add(opp);
			}
		}
	}

	private void SortAllLists()
	{
		// With one or zero opponents nothing is sorted, but the sublists built just before are
		// still used.
		if (_opponents.Count <= 1) return;

		if (sortType == SortType.Online)
		{
			if (_onlineOpponents.Count > 1)
			{
				_onlineOpponents.Sort(delegate(User x, User y)
				{
					// Both sublists use the same lastUpdate comparator, so they are ordered the
					// same way.
					return Comparators.CompareByNullableDateTime(x.lastUpdate, y.lastUpdate);
				});  
			}
			
			if (_offlineOpponents.Count > 1)
			{
				_offlineOpponents.Sort(delegate(User x, User y)
				{
					return Comparators.CompareByNullableDateTime(x.lastUpdate, y.lastUpdate);
				});
			}
			
			return;
		}
		
		if (sortType == SortType.GamesPlayed)
		{
			_opponents.Sort(delegate(User x, User y)
			{
				// Nulls go last: for a null x and a non-null y, true.CompareTo(false) is 1, so x
				// sorts after y; two nulls compare as 0.
				if (x == null || y == null) return (x == null).CompareTo(y == null);
				// Comparing y to x gives descending order: an opponent with 12 completed matches
				// comes before one with 3.
				return y.Stats.LocalUserStatsAgainst.TotalMatchesCompleted.CompareTo(
					x.Stats.LocalUserStatsAgainst.TotalMatchesCompleted);
			});
				
			return;
		}

		// Alphabetical is the fallthrough. Lower-casing both names makes "bob" sort before "Carl"
		// regardless of capitals.
		_opponents.Sort(delegate(User x, User y)
		{
			if (x == null || y == null) return (x == null).CompareTo(y == null);
			return x.ShortDisplayName.ToLower().CompareTo(y.ShortDisplayName.ToLower());
		});
	}

	#endregion

	#region Table data source

	protected override int NumberOfSections()
	{
		return (int) UserSection.NumberOfSections;
	}

	protected override int NumberOfRowsInSection(int section)
	{
		List<User> users = UsersForSection(section);
		if (users != null) return users.Count;

		return 0;
	}

	protected override float HeightForTableHeader()
	{
		// Blitz with alphabetical order has no section headers, so this 10-unit header pads the
		// top instead.
		return cellType == CellType.Blitz && sortType == SortType.Alphabetical ? 10 : 0;
	}

	protected override float HeightForTableFooter()
	{
		return cellType == CellType.Blitz ? 10 : 0;
	}

	protected override float HeightForHeader(int section)
	{
		// Casual gets a 50-unit header in every section, including empty ones.
		if (cellType == CellType.Casual) return 50;
		
		return cellType == CellType.Blitz && sortType == SortType.Online ? 45 : 0;
	}

	protected override float HeightForFooter(int section)
	{
		return 0;
	}

	protected override GameObject Header(int section)
	{
		if (cellType == CellType.Casual) return headerPrefab;
				
		// Blitz without Online sort gets no header prefab, matching its 0 height.
		return cellType == CellType.Blitz && sortType == SortType.Online ? blitzHeaderPrefab : null;
	}
	
	protected override void ConfigureHeader(GameObject header, int section)
	{
		GameListHeader gameListHeader = header.GetComponent<GameListHeader>();
		// A header without GameListHeader is left as it is.
		if (gameListHeader == null) return;
		
		switch ((UserSection) section) 
		{
			case UserSection.Online:
				gameListHeader.titleLabel.text = "Online";
				break;
			case UserSection.Offline:
				gameListHeader.titleLabel.text = "Offline";
				break;
			default: // Sorting by alphabetical or games played
				return;
		}
	}
	
	protected override float HeightForCell(TableIndex index)
	{
		// Row height depends on the row's position within its section. ConfigureCell passes the
		// same pair to SetModeForRow, so height and look agree.
		return StatsTableCell.HeightForMode(SkinnedTableCell.ModeForRow(index.Row, NumberOfRowsInSection(index.Section)));
	}

	protected override TableCell CellPrefabForReuseId(int reuseId)
	{
		// There is a single reuse id (0), so the prefab depends only on cellType.
		return cellType == CellType.Blitz ? facebookTableCell : statsTableCell;
	}

	protected override int CellReuseIdForIndex(TableIndex index)
	{
		return 0;
	}

	protected override void ConfigureCell(TableCell c, TableIndex index)
	{
		UserTableCell cell = c as UserTableCell;
		if (cell == null) return;
		
		User opponent = OpponentForIndex(index);
		// The closure captures this row's opponent, which may be null; OpponentCellClicked ignores
		// null.
		cell.SetFields(opponent, () => { _viewController.OpponentCellClicked(opponent); });
		
		cell.SetModeForRow(index.Row, NumberOfRowsInSection(index.Section));
	}

	private User OpponentForIndex(TableIndex index)
	{
		List<User> users = UsersForSection(index.Section);

		// Guards rows beyond the list, returning null instead of throwing.
		if (users != null && index.Row < users.Count)
		{
			return users[index.Row];
		}
		
		return null;
	}

	private List<User> UsersForSection(int section)
	{
		if (cellType == CellType.Blitz && sortType == SortType.Online)
		{
			switch ((UserSection) section)
			{
				case UserSection.Online:
					return _onlineOpponents;
				case UserSection.Offline:
					return _offlineOpponents;
				default: 
					return null;
			}
		}
		
		if (section == (int) UserSection.Opponents)
		{
			return _opponents;
		}

		return null;
	}
	
	#endregion
}
