/*
 * Sets Unity's target frame rate from the inspector field when the component awakes.
 */
using UnityEngine;

public class ForceFrameRateHelper : MonoBehaviour {
	public int frameRate = 60;

	public void Awake() {
		Application.targetFrameRate = frameRate;
	}
}
