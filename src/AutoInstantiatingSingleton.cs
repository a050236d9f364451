using UnityEngine;

/// <summary>
/// Gives the live T in the scene, and creates a GameObject named after T holding a new T when there
/// is none.
/// </summary>
public static class AutoInstantiatingSingleton<T> where T : MonoBehaviour
{
	private static T _instance;

	public static T Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = Object.FindObjectOfType<T>();
				if (_instance == null)
				{
					_instance = new GameObject(typeof(T).Name).AddComponent<T>();
				}
			}
			return _instance;
		}
	}
}
