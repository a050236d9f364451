/*
 * Sets Application.targetFrameRate from fps once, in Awake; later edits to fps are not applied.
 */
using UnityEngine;

public class FPSSetter : MonoBehaviour {
	public int fps = 60;
	
	public void Awake()
	{
		Application.targetFrameRate = fps;
	}
}
