/*
 * Singleton indicator that stays visible for at least HIDE_DELAY seconds after Show. A Hide that
 * comes sooner reschedules itself for the remaining time: shown at 10.0 and hidden at 10.2, it
 * deactivates at 10.7.
 */
using UnityEngine;

public class InGameNetworkActivityIndicator : BehaviourBase
{
	private const float HIDE_DELAY = 0.7f;

	private static InGameNetworkActivityIndicator _instance = null;
	public static InGameNetworkActivityIndicator Instance
	{
		get
		{
			return _instance;
		}
	}

	private float _timeShowed;

	public void Awake()
	{
		_instance = this;
		Hide();
	}

	public void Show()
	{
		_timeShowed = Time.time;
		CachedGameObject.SetActive(true);
	}

	public void Hide()
	{
		if (!CachedGameObject.activeSelf)
		{
			return;
		}

		float timeExecuted = Time.time - _timeShowed;
		if (timeExecuted < HIDE_DELAY)
		{
			DelayedLambda(HIDE_DELAY - timeExecuted, () => Hide());
		}
		else
		{
			CachedGameObject.SetActive(false);
		}
	}
}
