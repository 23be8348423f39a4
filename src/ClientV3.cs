/*
 * Combines two transports behind IBufferedClient: Send goes through WELTADORMatchClient and
 * SendUnreliable goes through UNETClient. Each frame, Update drains both clients' incoming
 * messages and passes each to the handlers registered for its type. It then lets UNETClient send
 * its update. BufferedClient only supplies the handler delegate type.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class BufferedClient : MonoBehaviour {
	public delegate void NetworkReaderMessageDelegate(NetworkReaderMessage netMsg);
}

public class BufferedClientV3 : MonoBehaviour, IBufferedClient
{
	bool offline = false;

	/// <summary>
	/// Handlers for each message type, called in registration order; one type can have several.
	/// </summary>
	Dictionary<short, List<BufferedClient.NetworkReaderMessageDelegate>> listeners = new Dictionary<short, List<BufferedClient.NetworkReaderMessageDelegate>>();

	NetworkStats stats;

	void Awake()
	{
		stats = GetComponent<NetworkStats>();
	}

	UNETClient unetClient;
	WELTADORMatchClient weltadorClient;

	/// <summary>
	/// Both transports are looked up on this same GameObject and must exist there before the first
	/// Update uses them.
	/// </summary>
	void Start()
	{
		unetClient = gameObject.GetComponent<UNETClient>();
		weltadorClient = gameObject.GetComponent<WELTADORMatchClient>();
	}

	public void RegisterHandler (short msgType, BufferedClient.NetworkReaderMessageDelegate handler) {
		if (offline) return;
		
		List<BufferedClient.NetworkReaderMessageDelegate> handlers;
		bool found = listeners.TryGetValue(msgType, out handlers);
		if (!found) {
			handlers = new List<BufferedClient.NetworkReaderMessageDelegate>(1);
			listeners.Add(msgType, handlers);
		}
		handlers.Add(handler);
	}

	public void SendUnreliable(MessageTyped msg) {
		if (offline) return;

		unetClient.Send(msg);
	}	

	public void Send(MessageTyped msg) {
		if (offline) return;
		
		weltadorClient.Send(msg);
	}

	void Update() {
		weltadorClient.CheckMessages(NotifyListeners);
		unetClient.CheckMessages(NotifyListeners);

		unetClient.SendUpdate();
	}

	/// <summary>
	/// Sets up this bufferedclient to act as a UNET host (or client, if it's the dedicated server).
	/// </summary>
	/// <returns>HostID</returns>
	public int SetupHost (bool server) {
		// Only the first call initializes the transport; later calls just return the existing
		// hostId.
		if (!unetClient.Initialized()) {
			offline = false;

			Debug.Log("Initializing network transport");
			unetClient.SetupHost(server);
		}
		return unetClient.hostId;
	}

	void NotifyListeners(short msgType, NetworkReaderMessage msg) {
		List<BufferedClient.NetworkReaderMessageDelegate> handlers;
		bool found = listeners.TryGetValue(msgType, out handlers);
		// A message with no registered handler is logged as an error and dropped.
		if (!found) {
			Debug.LogError("No listeners found for the received message of type " + msgType);
			return;
		}
		for (int i = 0; i < handlers.Count; i++) {
			handlers[i].Invoke(msg);
		}
	}

	public void Disconnect()
	{
		unetClient.Disconnect();
	}

	public void DisconnectNetworkHost() {
		unetClient.DisconnectNetworkHost();
	}
}
