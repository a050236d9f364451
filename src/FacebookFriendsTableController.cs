/*
 * Supplies a grouped table of users to the base table controller. One list, assigned through
 * ConnectedUsers, is split into online and offline lists and sorted, and sortType picks which
 * lists the table shows. In Online mode the Online and Offline sections have rows and headers; in
 * Alphabetical mode only the Connected section has rows, with a gap above the table and no section
 * headers. Setting ConnectedUsers runs the split and sort, while changing sortType only changes
 * which list each section reads, so the table must be reloaded after either. Tapping a cell asks
 * the view controller on the same GameObject to start a game with that cell's user.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FacebookFriendsTableController : TableController
{	
	/// <summary>
	/// These are the section indices used by the table. NumberOfSections is the count, so all three
	/// sections always exist, and sections not used by the current sortType report zero rows.
	/// </summary>
	private enum UserSection
		{
		Online = 0,
		Offline = 1,
		Connected = 2,
		NumberOfSections = 3,
		}
	
	/// <summary>
	/// SortToggleChanged casts the navbar toggle's selected index straight to this type, so toggle
	/// position 0 means Online and 1 means Alphabetical.
	/// </summary>
	public enum SortType
		{
		Online = 0,
		Alphabetical = 1
		}
	
	[HideInInspector]
	public SortType sortType;
	
	public GameObject headerPrefab;
	public UserTableCell cellPrefab;
	
	private FacebookFriendsViewController _viewController;
	
	private List<User> _onlineUsers;
	private List<User> _offlineUsers;
	private List<User> _connectedUsers;
	
    public List<User> ConnectedUsers
	{
		get { return _connectedUsers; }
		// Replacing the list rebuilds the online and offline lists and sorts the given list in
		// place, so the caller's list object gets reordered.
		set
		{
			_connectedUsers = value;
			Sort();
		}
	}
	
	public override void Awake()
	{
		base.Awake();
		// A FacebookFriendsViewController must be on the same GameObject, because each cell's tap
		// action calls it.
		_viewController = GetComponent<FacebookFriendsViewController>();
	}
	
	// -------------------------------------------------------------------------
	// UITableViewSource
	
	protected override Int32 NumberOfSections()
	{
		return (Int32)UserSection.NumberOfSections;
	}
	
	protected override int NumberOfRowsInSection(int section)
	{
		// UsersForSection returns null for sections the current sortType does not show, which
		// makes those sections report zero rows.
		List<User> users = UsersForSection(section);
		
		if (users != null)
		{
			return users.Count;
		}
		
		return 0;
	}
	
	protected override float HeightForTableHeader()
	{
		if (sortType == SortType.Online)
		{
			return 0f;
		}
		else
		{
			return 10f;
		}
	}
	
	protected override float HeightForTableFooter()
	{
		return 10f;
	}
	
	protected override float HeightForHeader(int section)
	{
		if (sortType == SortType.Online)
		{
			return 40f;
		}
		else
		{
			return 0f;
		}
	}
	
	protected override GameObject Header(int section)
	{
		if (sortType == SortType.Online)
		{
			return headerPrefab;
		}
		else
		{
			return null;
		}
	}
	
	protected override void ConfigureHeader(GameObject header, int section)
	{
		GameListHeader listHeader = header.GetComponent<GameListHeader>();
		if (listHeader != null)
		{
			switch ((UserSection)section)
			{
				case UserSection.Online:
					listHeader.titleLabel.text = "Online";
				break;
				
				case UserSection.Offline:
					listHeader.titleLabel.text = "Offline";
				break;
			}
		}		
	}
	
	protected override float HeightForCell( TableController.TableIndex index )
	{
		// The row index and its section's row count choose the cell mode, and that mode chooses
		// the height.
		return OpponentTableCell.HeightForMode(SkinnedTableCell.ModeForRow(index.Row, NumberOfRowsInSection(index.Section)));
	}
	
	protected override TableCell CellPrefabForReuseId( int reuseId )
	{
		return cellPrefab;
	}
	
	/// <summary>
	/// Every row uses reuse id 0, which CellPrefabForReuseId maps to cellPrefab.
	/// </summary>
	protected override int CellReuseIdForIndex( TableController.TableIndex index )
    {
		return 0;
	}
	
	protected override void ConfigureCell( TableCell c, TableController.TableIndex index )
	{
		UserTableCell userTableCell = c as UserTableCell;
		if (userTableCell == null)
		{
			return;
		}
		
		userTableCell.SetModeForRow(index.Row, NumberOfRowsInSection(index.Section));

		object representedObject = ObjectForIndex(index);
		User user = representedObject as User;
		// The lambda captures this row's user. StartGame returns without doing anything when that
		// user is null.
		userTableCell.SetFields(user, () => { _viewController.StartGame(user); });
				
	}
		
	private User ObjectForIndex(TableController.TableIndex index)
	{
		List<User> users = UsersForSection(index.Section);
		
		// A row index past the end of the list gives null instead of throwing.
		if ((users != null) && (index.Row < users.Count))
		{
			return users[index.Row];
		}
		
		return null;
	}
	
	private List<User> UsersForSection(int section)
	{
		// In Online mode only sections 0 and 1 map to lists, and in Alphabetical mode only section
		// 2 does, so no user appears in two sections at once.
		if (sortType == SortType.Online)
		{
			switch ((UserSection)section)
			{
				case UserSection.Online:
					return _onlineUsers;
				
				case UserSection.Offline:
					return _offlineUsers;
			}
		}
		else if (section == (int)UserSection.Connected)
		{
			return _connectedUsers;
		}
		
		return null;
	}
	
	private void Sort()
	{
		// A null connected list clears both derived lists, so every section reports zero rows.
		if (_connectedUsers == null)
		{
			_offlineUsers = null;
			_onlineUsers = null;
			return;
		}
		
		CreateOnlineAndOfflineLists();
		SortAllLists();
	}
	
	private void CreateOnlineAndOfflineLists()
	{		
		_onlineUsers = new List<User>();
		_offlineUsers = new List<User>();
		
		for (var i=0; i < _connectedUsers.Count; ++i)
		{
			User u = _connectedUsers[i];
			
			// Null entries are skipped, so they end up in neither the online nor the offline list,
			// but they stay in the connected list.
			if (u == null)
			{
				continue;
			}
			
			// Any status other than Offline counts as online.
			if (u.onlineStatus == User.OnlineStatus.Offline)
			{
				_offlineUsers.Add(u);
			}
			else
			{
				_onlineUsers.Add(u);
			}
		}
	}
	
	private void SortAllLists()
	{
		if (_onlineUsers.Count > 1)
		{
			// The online and offline lists are both ordered by lastUpdate through the shared
			// comparator, which handles null dates.
			_onlineUsers.Sort((x, y) => Comparators.CompareByNullableDateTime(x.lastUpdate, y.lastUpdate));
		}
		
		if (_offlineUsers.Count > 1)
		{
			_offlineUsers.Sort((x, y) => Comparators.CompareByNullableDateTime(x.lastUpdate, y.lastUpdate));
		}
		
		if (_connectedUsers.Count > 1)
		{
			_connectedUsers.Sort((x, y) =>
			{
				// Null users sort after non-null ones. For example, with x null and y non-null,
				// true.CompareTo(false) is 1, so x is placed after y; two nulls compare equal.
				if (x == null || y == null) return (x == null).CompareTo(y == null);
				// Names are lowercased before comparing, so letter case does not affect the
				// alphabetical order.
				return String.Compare(x.LongDisplayName.ToLower(), y.LongDisplayName.ToLower());
			});
		}
	}
}
