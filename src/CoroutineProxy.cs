using UnityEngine;

/// <summary>
/// One object that survives scene loads, for code that is not a MonoBehaviour to run coroutines
/// and delayed lambdas on.
/// </summary>
public class CoroutineProxy : BehaviourBase
{
	public static CoroutineProxy Instance
	{
		get { return AutoInstantiatingSingleton<CoroutineProxy>.Instance; }
	}

	void Awake()
	{
		DontDestroyOnLoad(gameObject);
	}
}
