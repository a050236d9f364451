/*
 * Publish/subscribe hub: listeners register a delegate for each NotificationType, and posting a
 * Notification calls every delegate registered for that type, in the order they were added.
 * Instance creates the shared object the first time it is read.
 */
using UnityEngine;
using System.Collections;

public class NotificationCenter {

	private static NotificationCenter _instance = null;
	
	/// <summary>
	/// Holds one list per notification type, indexed by the enum's integer value, so type values
	/// must be 0–51. A slot stays null while that type has no listeners.
	/// </summary>
	private ArrayList[] _listeners = new ArrayList[52];
	
	public NotificationCenter()
	{
		// A second construction leaves the existing instance in place, and the new object is not
		// registered.
		if (_instance != null)
		{
			Debug.Log("NotificationCenter _instance is not null");
			return;
		}
		_instance = this;
	}
	
	~NotificationCenter()
	{
		_instance = null;
	}
	
	public static NotificationCenter Instance
	{
		get 
		{
			if (_instance == null)
			{
				new NotificationCenter();
			}
			return _instance;
		}
	}
	
	public void AddListener(OnNotificationDelegate newListenerDelegate, NotificationType type)
	{
		int typeIndex = (int)type;
		if (_listeners[typeIndex] == null)
		{
			_listeners[typeIndex] = new ArrayList();	
		}
		// Delegates compare equal when their target and method match, so adding the same handler
		// twice keeps a single entry.
		if (!_listeners[typeIndex].Contains(newListenerDelegate))
		{
			_listeners[typeIndex].Add(newListenerDelegate);
		}
	}
	
	public void RemoveListener(OnNotificationDelegate listenerDelegate, NotificationType type)
	{
		int typeIndex = (int)type;
		if (_listeners[typeIndex] == null)
		{
			return;
		}
		if (_listeners[typeIndex].Contains(listenerDelegate))
		{
			_listeners[typeIndex].Remove(listenerDelegate);
		}
		// An emptied list is set back to null, so posting that type returns at once.
		if (_listeners[typeIndex].Count == 0)
		{
			_listeners[typeIndex] = null;
		}
	}
	
	public void PostNotification(Notification note)
	{
		int typeIndex = (int)note.type;
		if (_listeners[typeIndex] == null)
		{
			return;
		}
		// A copy of the list, so listeners may add or remove themselves during the callback.
		foreach (OnNotificationDelegate listenerDelegate in _listeners[typeIndex].ToArray())
		{
			listenerDelegate(note);
		}
	}
	
	public void PostNotification(NotificationType type, object userInfo)
	{
		Notification note = new Notification(type, userInfo);
		PostNotification(note);
	}
	
	public void PostNotification(NotificationType type)
	{
		Notification note = new Notification(type);
		PostNotification(note);
	}
}
