/*
 * Hosts a two-player matchmaker match, turns it into a relay host, and keeps re-hosting until the
 * other player connects or the game ends successfully. HostGame calls CreateMatch, whose callback
 * records the network id and access token and calls StartServer. StartServer connects as relay
 * host, fires the success action once, and starts a three-second poll that checks the match is
 * still listed. The connect message fires playerJoined once, while error, disconnect and
 * stale-connection messages disconnect and go through RetryHosting, which calls HostGame again
 * with the same callbacks. OnDestroy removes a created match that nobody joined.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using IceEngine;
using IFacebook;
using UI;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.Match;
using UnityEngine.Networking.Types;

public class MatchConnectorServer : MonoBehaviour 
{
	System.Action success;
	System.Action playerJoined;
    
	bool waitingForOtherPlayer;
	GameState gameState;
	bool eventsRegistered;

    MatchConnector matchConnector;
	MatchInfo matchResponse;
	IBufferedClient bufferedClient;
    
    [HideInInspector] public bool active {get; private set;}
	[HideInInspector] public NetworkID networkId {get; private set;}

    /// <summary>
    /// This name is sent to CreateMatch and used as the ListMatches filter. It is built from the
    /// frame count at each HostGame call.
    /// </summary>
    string latestMatchName;
    /// <summary>
    /// Stays 0 until a match has been created; OnDestroy uses it to decide whether there is a match
    /// to destroy.
    /// </summary>
    float roomCreatedTimestamp;
    float roomLostTimestamp;
    bool roomStateCheckRunning;
    bool someoneHasJoinedGame;
    bool roomWasLost = false;
    
	
	void Awake() {
		matchConnector = GetComponent<MatchConnector>();
		
		gameState = IngameScene.gameState;
		
		bufferedClient = GetComponent<IBufferedClient>();
	}
	
    void Start() {
        
    }
	
	public void HostGame(System.Action success, System.Action playerJoined) {
		
        this.active = true;
		this.success = success;
		this.playerJoined = playerJoined;
		matchConnector.Init();
		Debug.Log("Registering match");
		
        latestMatchName = matchConnector.EncodeName(Time.frameCount);
        
		RegisterEvents();
		
		matchConnector.matchMaker.CreateMatch(
			latestMatchName,
			2u,
			true,
			matchConnector.startInfo.Password,
			string.Empty,
			string.Empty,
			0,
			0,
			(bool matchCreatedSuccess, string extendedInfo, MatchInfo matchResponse) => {
                
                Debug.Log("Match created: " + matchCreatedSuccess);
                
                if(matchResponse == null) {
                    // sometimes the creation seems to success but calling racks up an exception
                    Debug.Log("Creating match was failure (matchinfo was null), trying again");
                    RetryHosting();
                    return;
                }

                if(!matchCreatedSuccess) {
					Debug.Log("Creating match was failure, trying again");
					
                    RetryHosting();
				}
				else {
					// prevNetworkId holds the id from the previous hosting attempt. Comparing it
					// below tells a re-created match apart from the first one.
					var prevNetworkId = networkId;
					networkId = matchResponse.networkId;
					this.matchResponse = matchResponse;
                    roomCreatedTimestamp = Time.unscaledTime;
                    
                    // If the component was destroyed while CreateMatch was pending, the new match
                    // is destroyed right away instead of being hosted.
                    if(this == null) {
                        matchConnector.matchMaker.DestroyMatch(networkId, 0, OnRoomDestroyed);
                        return;
                    }
                    
					Debug.Log("Match created on the MatchServer, creating actual server");
					Utility.SetAccessTokenForNetwork(matchResponse.networkId, matchResponse.accessToken);
					
					// success is null only after StartServer has already fired it, so this branch
					// runs on re-hosting. It reports the new network id to the game server, which
					// clients detect in their Update.
					if (success == null && prevNetworkId != networkId) { // Registering new NetworkId to existing gameId
						StartCoroutine(WELTADORServer.Instance.ReportNetworkId(matchConnector.startInfo.MatchId, networkId));
					}
					
					StartServer();
				}
			}
		);
	}
	
	void StartServer() {
        // SetupHost(true) prepares the local host in server mode, and its result is passed as the
        // host id to ConnectAsNetworkHost.
        int generalPurposeChannelId = bufferedClient.SetupHost(true);
		byte error;
		NetworkTransport.ConnectAsNetworkHost(
			generalPurposeChannelId,
			matchResponse.address,
			matchResponse.port,
			matchResponse.networkId,
			Utility.GetSourceID(),
			matchResponse.nodeId,
			out error);
		bool noErrors = MatchConnector.CheckErrors(error, "Error starting server: ", "Server started");
		
		if (noErrors) {
            if (success != null) {
				success();
				success = null;
			}
			
            // Marks the next connect message as the expected opponent; OnServerConnect warns if a
            // connect arrives without this flag set.
            waitingForOtherPlayer = true;
            
			gameState.RelayReconnect();
            
            StartCoroutine(CheckRoomStatePeriodically());

        } else {
			RetryHosting();
		}
	}

    /// <summary>
    /// The flag stops a later HostGame from starting a second poll loop. It is never cleared, so
    /// the first loop keeps running across re-hosts and reads the latest match name on each pass.
    /// </summary>
    IEnumerator CheckRoomStatePeriodically() {
        if(roomStateCheckRunning) {
            yield break;
        }
        roomStateCheckRunning = true;
        
        bool shouldExit = false;
        // The loop ends on the game-start event or when the component is destroyed; both are
        // checked after each three-second wait.
        IngameScene.gameState.OnGameStarted += () => shouldExit = true;

        while(true) {
            yield return new WaitForSeconds(3f);
            if(shouldExit) {
                break;
            }
            if(this == null) { // can be destroyed during the call
                break;
            }
            matchConnector.matchMaker.ListMatches(0, 20, latestMatchName, true, 0, 0,
                OnMatchListReceived);
        }
    }

    void OnDestroy() {
        if(roomWasLost && !someoneHasJoinedGame) {
            var secondsSinceRoomCreation = roomLostTimestamp - roomCreatedTimestamp;
            AnalyticsPool.Event(AnalyticsEvents.MatchServerLostRoom, "SecondsSinceRoomCreation", secondsSinceRoomCreation);
        }
        
        // A match that was created but never joined is removed from the matchmaker.
        if(roomCreatedTimestamp > 0 && !someoneHasJoinedGame) {
            matchConnector.matchMaker.DestroyMatch(networkId, 0, OnRoomDestroyed);
        }
    }

    void OnRoomDestroyed(bool s, string extendedInfo) {
        Debug.Log("Room destroyed: " + s + " " + extendedInfo);
    }

    void OnMatchListReceived(bool listSuccess, string extendedInfo, List<MatchInfoSnapshot> matches) {
        if(this == null) { // can be destroyed during the call
            return;
        }
        
        // An empty list for the exact name counts as the room being lost. List failures and null
        // lists are only logged, and a later non-empty result does not clear roomWasLost.
        if (!listSuccess) {
            Debug.Log("Requesting for match list failed: " + extendedInfo);
        }
        else if (matches == null) {
            Debug.Log("List of requested matches was null: " + extendedInfo);
        }
        else if (matches.Count == 0) {
            Debug.Log("No match found with name: " + latestMatchName);
            roomWasLost = true;
            roomLostTimestamp = Time.unscaledTime;
        }
        else {
            Debug.Log("Match was still up");
        }
    }

    void RegisterEvents() {
		if (eventsRegistered) {
			return;
		}
		
		eventsRegistered = true;

        // One shared delegate serves every error and disconnect message: it drops the relay host,
        // then re-hosts.
        BufferedClient.NetworkReaderMessageDelegate reconnect = msg => {
            DisconnectServer();
            RetryHosting();
        };

		bufferedClient.RegisterHandler(PoolMsgType.MatchConnectUNET, OnServerConnect);
        
        // all these are server-side error or disconnect handlers
		bufferedClient.RegisterHandler(PoolMsgType.MatchError, reconnect);
		bufferedClient.RegisterHandler(PoolMsgType.RelayError, reconnect);
		bufferedClient.RegisterHandler(PoolMsgType.MatchDisconnect, reconnect);
		bufferedClient.RegisterHandler(PoolMsgType.RelayDisconnect, reconnect);
        
        bufferedClient.RegisterHandler(PoolMsgType.StaleConnection, msg => {
	        Debug.LogWarning("Reconnecting because of stale connection");
            reconnect(msg);
        });
	}

	void OnServerConnect(NetworkReaderMessage msg) {
        if(this == null) {
            return;
        }
        
        if(!waitingForOtherPlayer) {
            Debug.LogWarning("Someone joined the game unexpectedly");
        }
		waitingForOtherPlayer = false;
		Debug.Log ("Server: client connected");

		gameState.MatchReconnect();
        someoneHasJoinedGame = true;
        
		// playerJoined is cleared after its first call, so PlayersConnected also runs only on the
		// first connection.
		if (playerJoined != null) {
			playerJoined();
			playerJoined = null;
			
			gameState.PlayersConnected();
		}
		
	}

	void DisconnectServer() {
        if(this == null) {
            return;
        }
        
        // After a successful game end the host is still disconnected, but the game state is not
        // told about a disconnect.
        if(!matchConnector.gameEndedSuccessfully) {
            gameState.MatchDisconnect();
            gameState.RelayDisconnect();
        }
		
		bufferedClient.DisconnectNetworkHost();
	}

	void RetryHosting() {
        if(this == null) {
            return;
        }
        
        if(matchConnector.gameEndedSuccessfully) {
            return;
        }
		gameState.MatchDisconnect();
		gameState.RelayDisconnect();
		
		// Passes the current callbacks. success is already null once a server has started, which
		// the CreateMatch callback uses to detect a re-host.
		matchConnector.StartReconnecting(() => {
			HostGame(success, playerJoined);
        	});
	}
	
}
