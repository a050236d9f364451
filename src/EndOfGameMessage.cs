/// <summary>
/// Shows an "All turns taken!" toast at most once per match ID: a new ID re-arms it, repeat calls
/// with the same ID do nothing, and Reset re-arms it for any ID.
/// </summary>
public class EndOfGameMessage
{
	private bool _didShow;
	private string _previousMatchID;


	public void Show(string matchID)
	{
		ResetToMatchID(matchID);

		if (_didShow)
		{
			return;
		}
		_didShow = true;


		Toast.Instance.Show(new ToastItem("All turns taken!", ToastItem.Placement.Bottom));
	}

	public void Reset()
	{
		_previousMatchID = string.Empty;
		_didShow = false;
	}

	private void ResetToMatchID(string matchID)
	{
		if (_previousMatchID != matchID)
		{
			_previousMatchID = matchID;
			_didShow = false;
		}
	}
}
