/*
 * Screen listing the local player's previous opponents, driving the
 * PreviousOpponentsTableController on the same object. Whether match is a BlitzMultiplayerMatch
 * decides the table layout, default sort and nav bar toggle label; the toggle's state 1 switches
 * to alphabetical order. Opponents are fetched whenever the view appears other than via Back, at
 * most once a minute after a successful fetch. The result goes to the table and shows or hides the
 * empty-list placeholder. Tapping an opponent pushes the stats view or match setup depending on
 * viewMode, with match carrying that opponent.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class PreviousOpponentsViewController : ViewController
{
	public enum ViewMode
	{
		Stats,
		Challenge
	}
	
	[HideInInspector] public MultiplayerMatch match;
	public GameObject emptyListCell;
	/// <summary>
	/// Defaults to Challenge, so taps start a game unless a caller sets Stats.
	/// </summary>
	[HideInInspector] public ViewMode viewMode = ViewMode.Challenge;
	
	private PreviousOpponentsTableController _tableController;
	/// <summary>
	/// Starts at DateTime's default, so the first fetch always passes the throttle. It is updated
	/// only on success, so a failed fetch can retry at once.
	/// </summary>
	private DateTime _lastFetchTime;

	private bool IsBlitzFlow => match is BlitzMultiplayerMatch;

	public void Awake()
	{
		_tableController = CachedGameObject.GetComponent<PreviousOpponentsTableController>();
	}
	
	public override void ViewWillAppear()
	{
		base.ViewWillAppear();
		LayoutNavBar();
		
		if (IsBlitzFlow)
		{
			// Set on every appearance so the table matches the flow; LayoutNavBar resets the
			// toggle to state 0 to match this default sort.
			_tableController.sortType = PreviousOpponentsTableController.SortType.Online;
			_tableController.cellType = PreviousOpponentsTableController.CellType.Blitz;
		}
		else
		{
			_tableController.sortType = PreviousOpponentsTableController.SortType.GamesPlayed;		
			_tableController.cellType = PreviousOpponentsTableController.CellType.Casual;
		}
	}

	public override void ViewDidAppear(bool fromBackButton)
	{
		base.ViewDidAppear(fromBackButton);

		// Returning via Back keeps the list already shown instead of fetching again.
		if (!fromBackButton)
		{
			FetchPreviousOpponents();	
		}
	}

	public override void ViewDidDisappear()
	{
		base.ViewDidDisappear();
		
		AppNavBar navBar = NavBar as AppNavBar;
		if (navBar != null)
		{
			navBar.SetLogoMode(AppNavBar.LogoMode.Domino);
			navBar.previousOpponentsToggle.gameObject.SetActive(false);
			// Removing the handler balances the += in LayoutNavBar. Without it, each appearance
			// would add another handler, and one toggle would refresh the table several times.
			navBar.previousOpponentsToggle.OnToggleChanged -= OpponentsSortToggleChanged;
		}
	}
	
	#region NavBar Setup
	
	private void LayoutNavBar()
	{
		AppNavBar navBar = NavBar as AppNavBar;
		if (navBar != null)
		{
			navBar.SetLogoMode(AppNavBar.LogoMode.None);
			navBar.previousOpponentsToggle.CachedGameObject.SetActive(true);
			navBar.previousOpponentsToggle.OnToggleChanged += OpponentsSortToggleChanged;
			navBar.previousOpponentsToggle.State = 0;
			
			if (IsBlitzFlow)
			{
				navBar.PreviousOpponnentsToggleName = "Online";
			}
			else
			{
				navBar.PreviousOpponnentsToggleName = "# Games";
			}
		}
	}
	
	#endregion

	#region Data
	
	public void FetchPreviousOpponents()
	{
		// Throttle example: a successful fetch 30 seconds ago gives 0.5 minutes, under 1, so this
		// returns without showing the loader.
		if ((DateTime.Now - _lastFetchTime).TotalMinutes < 1f) return;

		Successometer.Instance.Show("Loading...");

		LocalUser.Instance.FetchStatsVsOpponents((ModelResponse response, List<User> opponents) =>
		{
			if (response.IsSuccess)
			{
				_lastFetchTime = DateTime.Now;
				Successometer.Instance.Hide();
				// The Opponents setter sorts and reloads the table.
				_tableController.Opponents = opponents;

				HandleEmptyListCell(opponents);
			}
			else if (response.IsTimeout)
			{
				Successometer.Instance.TimeoutAndHide();
			}
			else
			{
				Successometer.Instance.FailAndHide();
			}
		});
	}

	private void HandleEmptyListCell(List<User> opponents)
	{
		if (IsOpponentsListEmptyOrNull(opponents))
		{
			emptyListCell.SetActive(true);
		}
		else
		{
			emptyListCell.SetActive(false);
		}
	}

	private bool IsOpponentsListEmptyOrNull(List<User> opponents)
	{
		if (opponents == null || opponents.Count <= 0)
		{
			return true;
		}

		return false;
	}

	#endregion
	
	public void OpponentsSortToggleChanged(Toggle toggle, int selected)
	{
		// State 1 means alphabetical; any other state restores the flow's default sort.
		if (selected == 1)
		{
			_tableController.sortType = PreviousOpponentsTableController.SortType.Alphabetical;
		}
		else
		{
			if (IsBlitzFlow)
			{
				_tableController.sortType = PreviousOpponentsTableController.SortType.Online;	
			}
			else
			{
				_tableController.sortType = PreviousOpponentsTableController.SortType.GamesPlayed;		
			}
		}
		
		_tableController.Refresh();
	}

	public void OpponentCellClicked(User opponent)
	{
		// Null arrives when a cell's row had no opponent.
		if (opponent == null) return;
		
		if (viewMode == ViewMode.Stats)
		{
			ShowStatsDetailView(opponent);
		}
		else
		{
			StartGame(opponent);
		}
	}

	private void ShowStatsDetailView(User opponent)
	{
		Push(RootView.Instance.AppNavController.OpponentViewController, (ViewController vc) =>
		{
			OpponentViewController opponentVC = vc as OpponentViewController;
			if (opponentVC != null)
			{
				// Sets the opponent on the shared match object, then hands that same match to the
				// pushed controller in the push callback.
				match.opponentParticipant = new Participant(opponent);
				opponentVC.Match = match;
			}
		});
	}

	private void StartGame(User opponent)
	{
		Push(RootView.Instance.AppNavController.MatchSetupViewController, (ViewController vc) =>
		{
			MatchSetupViewController matchSetupVC = vc as MatchSetupViewController;
			if (matchSetupVC != null)
			{
				// Same pattern as the stats path, but the match goes to match setup to start a
				// game.
				match.opponentParticipant = new Participant(opponent);
				matchSetupVC.match = match;
			}
		});
	}
}
