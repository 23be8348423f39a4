/*
 * Shows the server name in a Text component once the server settings have arrived.
 */
using UnityEngine;
using UnityEngine.UI;

public class ServerName : MonoBehaviour {
	
	WELTADORServer serv;
	Text text;
	
	void Start () {
		serv = WELTADORServer.Instance;
		text = GetComponent<Text>();
		text.text = string.Empty;
	}
	
	/// <summary>
	/// Polls each frame while serverSettings is null. Setting enabled to false afterwards stops
	/// Update, so the name is written only once.
	/// </summary>
	void Update () {
		if(serv.serverSettings == null)
			return;
		
		text.text = serv.serverSettings.serverName;
		enabled = false;
	}
}
