/*
 * Scene-wide point that passes each nonzero scroll delta given to OnScrollWheel on to
 * OnScrollWheelChange subscribers.
 */
using UnityEngine;

public class ScrollWheelListener : MonoBehaviour {
	
	private static ScrollWheelListener _instance;
	public static ScrollWheelListener Instance
	{
	  get
	  {
		return _instance;
	  }
	}
	
	public event System.Action<float> OnScrollWheelChange;
	
	private void Awake()
	{
		// The last instance to run Awake wins, and Instance is null until one has.
		_instance = this;
	}
	
	public void OnScrollWheel(float delta)
	{
		if (delta != 0 && OnScrollWheelChange != null)
		{
			OnScrollWheelChange(delta);
		}
	}
}
