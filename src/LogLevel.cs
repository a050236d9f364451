/*
 * On Start, inspector toggles switch on API client and Facebook logging.
 */
using UnityEngine;

public class LogLevel : MonoBehaviour {
	
	public bool API = false;
	public bool Facebook = false;
	
	void Start () {
		if (API) LanroRia.Client.ShouldLog = true;
		if (Facebook) FacebookManager.ShouldLog = true;
	}
}
