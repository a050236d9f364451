using UnityEngine;

public class MobileCreateUsernameViewController : CreateUsernameViewController 
{
	#region CreateUsernameViewController Overrides
	public override void Start()
	{
		base.Start();

		// update suggested username from server if Guest
		if (Session.Instance.IsGuest)
		{
			GetSuggestedUsernameFromServer();
		}
	}
	#endregion
}
