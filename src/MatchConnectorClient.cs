/*
 * Joins an existing matchmaker match as the client, opens a relay connection to the match's host,
 * and keeps retrying until it is connected. StartRegisteringToExistingMatch either reuses the last
 * joined network id or calls JoinMatch. The JoinMatch callback, OnMatchRegistered, stores the
 * match info and calls ConnectThroughRelay. The caller's success action fires once, from
 * OnClientConnect, when the connect message arrives. Join failures, relay errors, disconnect and
 * stale-connection messages, and a new network id from the server all lead through
 * MatchConnector.StartReconnecting back into StartRegisteringToExistingMatch.
 */
using IceEngine;
using UI;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.Match;
using UnityEngine.Networking.Types;

public class MatchConnectorClient : MonoBehaviour 
{
	System.Action success;
	GameState gameState;
	
	bool eventsRegistered;
	MatchInfo matchInfo;
	IBufferedClient bufferedClient;
	MatchConnector matchConnector;
	
	bool replyReceivedFromMatchConnector;
    bool roomNeverFound = true;
	
	/// <summary>
	/// ulong.MaxValue marks that no id has been tried or joined yet. Update relies on this to
	/// ignore the time before the first join attempt.
	/// </summary>
	NetworkID latestSuccessfullyJoined = (NetworkID) ulong.MaxValue;
	NetworkID latestTryingToJoin = (NetworkID) ulong.MaxValue;
	
	void Awake() {
		matchConnector = GetComponent<MatchConnector>();
		gameState = IngameScene.gameState;
		bufferedClient = GetComponent<IBufferedClient>();
	}

	/// <summary>
	/// If the server's network id equals the last one joined successfully, matchInfo from that join
	/// is reused and JoinMatch is skipped. Otherwise the id is kept in latestTryingToJoin so that
	/// OnMatchRegistered can promote it on success.
	/// </summary>
	public void StartRegisteringToExistingMatch(System.Action success) {
		this.success = success;
		
		matchConnector.Init();
		
		RegisterEvents();
        
		NetworkID latestReceivedFromServer = WELTADORServer.Instance.latestNetworkIDFromServer;
        Debug.Log("NetworkId " + latestReceivedFromServer);
        if (latestReceivedFromServer == latestSuccessfullyJoined) {
            ConnectThroughRelay();
        } else {
            latestTryingToJoin = latestReceivedFromServer;
            matchConnector.matchMaker.JoinMatch(WELTADORServer.Instance.latestNetworkIDFromServer, matchConnector.startInfo.Password, string.Empty, string.Empty, 0, 0, OnMatchRegistered);
        }
    }
	
	/// <summary>
	/// Handlers are registered only once per component, because StartRegisteringToExistingMatch
	/// runs again on every retry.
	/// </summary>
	void RegisterEvents() {
		if (eventsRegistered) {
			return;
		}
		
		eventsRegistered = true;
		
		bufferedClient.RegisterHandler(PoolMsgType.MatchConnectUNET, OnClientConnect);
		bufferedClient.RegisterHandler(PoolMsgType.MatchError, Reconnect);
		bufferedClient.RegisterHandler(PoolMsgType.MatchDisconnect, Reconnect);
        bufferedClient.RegisterHandler(PoolMsgType.StaleConnection, msg => {
	        Debug.LogWarning("Reconnecting because of stale connection");
	        bufferedClient.Disconnect();
	        Reconnect(msg);
        });
	}

	/// <summary>
	/// this == null is Unity's test for a destroyed component, since handlers and callbacks can
	/// still arrive after destruction. After a successful game end nothing is retried.
	/// </summary>
	void Reconnect(NetworkReaderMessage msg) {
        if(this == null) {
            // This already happened once, that this was null somehow. 
            // Not sure how possible it is still. Reconnect gets called 
            // in some weird places after all.
            return;
        }
        
        if(matchConnector.gameEndedSuccessfully) {
            return;
        }
        
		gameState.MatchDisconnect();
		gameState.RelayDisconnect();
		
		ReRegisterToMatch();
	}

	void DisconnectServer() {
        if(this == null) {
            return;
        }
        
		gameState.MatchDisconnect();
		gameState.RelayDisconnect();
		bufferedClient.DisconnectNetworkHost();
	}

	void OnMatchRegistered(bool success, string extendedInfo, MatchInfo response) {
        if(this == null) {
            return;
        }
        
		replyReceivedFromMatchConnector = true;
		if (success) {
			roomNeverFound = false;
			latestSuccessfullyJoined = latestTryingToJoin;
			matchInfo = response;
			// The stored token is replaced only when one is already stored for this network id and
			// its bytes differ. When none is stored, nothing is saved here.
			var registeredToken = Utility.GetAccessTokenForNetwork(response.networkId);
			if (registeredToken != null) {
				var newReceivedToken = response.accessToken;
				if (newReceivedToken.GetByteString().Equals(registeredToken.GetByteString())) {
					Debug.Log("Token already registered");
					
				} else {
					Debug.Log("Registering new token " + newReceivedToken.GetByteString());
					Utility.SetAccessTokenForNetwork(response.networkId, newReceivedToken);
				}
			}
			ConnectThroughRelay();
			
		} else {
			string specificMessage = matchInfo != null ? ": " + extendedInfo : string.Empty;
			Debug.Log("Connecting to match failed" + specificMessage);
			ReRegisterToMatch();
		}
	}	

	void ConnectThroughRelay() {
		Debug.Log("Connecting to " + matchInfo.address + ":" + matchInfo.port);
		// SetupHost(false) prepares the local host in client mode, and its result is passed as the
		// host id to ConnectToNetworkPeer. That call only starts the connection; success arrives
		// later as the connect message handled by OnClientConnect.
		int generalPurposeChannelId = bufferedClient.SetupHost(false);
		gameState.RelayReconnect();
		byte error;
		NetworkTransport.ConnectToNetworkPeer(
			generalPurposeChannelId,
			matchInfo.address,
			matchInfo.port,
			0,
			0,
			matchInfo.networkId,
			Utility.GetSourceID(),
			matchInfo.nodeId,
			out error);
		bool noErrors = MatchConnector.CheckErrors(error, "Error connecting to server: ", "Trying to connect to server");
		if (!noErrors) {
			ReRegisterToMatch();
		}
	}

	void OnClientConnect(NetworkReaderMessage msg) {
        if(this == null) {
            return;
        }
        
		gameState.MatchReconnect();
		
		Debug.Log ("connected");
		// success is cleared after its first call. Retries then pass the null action back into
		// StartRegisteringToExistingMatch, so PlayersConnected and the caller are not invoked
		// again.
		if(success != null) {
			gameState.PlayersConnected();
			success();
			success = null;
		}
	}

	void ReRegisterToMatch() {
        if(this == null) {
            return;
        }
        
		matchConnector.StartReconnecting(() => {
			StartRegisteringToExistingMatch(success);
		});
	}
    
    void OnDestroy() {
        // Counts sessions where the matchmaker replied but no join succeeded.
        if(replyReceivedFromMatchConnector && roomNeverFound) {
            AnalyticsPool.Event(AnalyticsEvents.MatchClientNeverFoundRoom);
        }
    }
	
    /// <summary>
    /// Polls each frame for the server reporting a different network id than the one being joined,
    /// such as after the host re-creates its match and reports the new id. When that happens, the
    /// current connection is dropped and the join restarts with the new id.
    /// </summary>
    void Update() {
		if (latestTryingToJoin != (NetworkID) ulong.MaxValue
		    && latestTryingToJoin != WELTADORServer.Instance.latestNetworkIDFromServer
		    && !matchConnector.gameEndedSuccessfully) {
			Debug.Log("New NetworkdID detected, reconnecting");

			bufferedClient.Disconnect();
            Reconnect(null);
		}
	}
    
}
