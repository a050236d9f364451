using UnityEngine;

public class DPIAtlasPicker : MonoBehaviour {
	
	public float DPIThreshold = 200f;
	
	public void Awake()
	{
		// Screen.dpi returns 0 when Unity cannot tell the density, and that falls into the
		// out-of-range branch.
		float dpi = Screen.dpi;
		if (dpi < 50 || dpi > 750) {
			// something is wrong with determining the DPI, so we default to the @2x
			tk2dSystem.CurrentPlatform = "2x";
		} else if (dpi > DPIThreshold) {
			// if the screen DPI is higher than our threshold, pick the higher-rez atlas
			tk2dSystem.CurrentPlatform = "2x";
		} else {
			// otherwise, pick the lower-rez version
			tk2dSystem.CurrentPlatform = "1x";
		}
	}
}
