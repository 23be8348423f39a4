/*
 * Tracks whether the current match has started and ended, and decides what to do when a reconnect
 * is requested. Init sets up the UNet matchmaker on the ScreenManager object once and copies the
 * start info from the game client. StartReconnecting reads the latest server match state: after
 * the start, a forfeit ends the game for the other side and other terminal states are only logged;
 * before the start, any listed state restarts the ingame scene. Otherwise it starts a server
 * reconnect attempt if the game had started, and it calls the given action after 0.2 seconds.
 */
using IceEngine;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.Match;

public class MatchConnector : MonoBehaviour {
    /// <summary>
    /// Separates the game name from the running number in encoded match names.
    /// </summary>
    private const char ATTRIBUTE_SEPARATOR = '|';
    GameState gameState;
    public int appId;

    public MatchStartInfoDTO startInfo { get; private set; }
    IGameClient gameClient;
    [HideInInspector]
    public NetworkMatch matchMaker;
    bool reconnecting;

    public bool gameEndedSuccessfully { get; private set; }
    public bool gameStartedSuccessfully { get; private set; }

    void Awake() {
        gameStartedSuccessfully = false;
        gameEndedSuccessfully = false;
        gameState = IngameScene.gameState;
        gameClient = GetComponent<IGameClient>();
    }

    void Start() {
        // Subscribed in Start because the game state reference is only taken in Awake.
        gameState.OnGameStarted += () => {
            gameStartedSuccessfully = true; 
        };
        gameState.OnGameEnded += (VictoryState state) => { 
            gameEndedSuccessfully = true; 
        };
    }

    void UpdateDTO(){
        startInfo = gameClient.startInfo;
    }

    public void Init() {
        // Only the first call does anything, so startInfo is copied once and later changes to the
        // client's start info are not picked up.
        if (matchMaker == null) {
            matchMaker = ScreenManager.Instance.GetComponent<NetworkMatch>();
            if (matchMaker == null) {
                matchMaker = ScreenManager.Instance.gameObject.AddComponent<NetworkMatch>();
                matchMaker.baseUri = new Uri("https://us1-mm.unet.unity3d.com/");
            }
            UpdateDTO();
        }
    }

    public string EncodeName(int runningNumber) {
        // Example: game name "abc" and runningNumber 3 give "abc|3".
        return startInfo.GameName + ATTRIBUTE_SEPARATOR + runningNumber;
    }

    public void StartReconnecting(Action a) {
        var currentState = WELTADORServer.Instance.latestMatchStateFromServer;

        if (gameStartedSuccessfully) {
            // A forfeit by one side ends the game with the other side as the winner.
            if (currentState == MatchState.MasterForfeited) {
                gameState.GameEnded(VictoryState.ClientWon);
                return;
            } else if (currentState == MatchState.ClientForfeited) {
                gameState.GameEnded(VictoryState.ServerWon);
                return;
            } else if (currentState == MatchState.CanceledBeforeStarting ||  
                       currentState == MatchState.FinishedSuccessfully || 
                       currentState == MatchState.FinishedByAutomata ||
                       currentState == MatchState.InternalError ||
                       currentState == MatchState.Unfinished) { // This state shouldn't happen on client after game starts
                AnalyticsPool.Event(AnalyticsEvents.MatchUnexpectedStateAfterSuccessfullyStarting, "State", currentState);
                Debug.LogWarning("Trying to reconnect, but state of the match was " + currentState);
                return;
            }
        } else if (currentState == MatchState.Unfinished || 
                   currentState == MatchState.MasterForfeited ||
                   currentState == MatchState.ClientForfeited ||
                   currentState == MatchState.CanceledBeforeStarting ||  
                   currentState == MatchState.FinishedSuccessfully || 
                   currentState == MatchState.FinishedByAutomata ||
                   currentState == MatchState.InternalError) {
            AnalyticsPool.Event(AnalyticsEvents.MatchStateChangeBeforeStart, "State", currentState);
            Debug.LogWarning("When trying to reconnect, match state on server was " + currentState);
            ScreenManager.Instance.PopAllActivePopups();
            ScreenManager.Instance.PopScene();
            ScreenManager.Instance.PushScene("IngameScene", true, false);
            return;
        }

        if (gameEndedSuccessfully) {
            Debug.Log("Reconnect was asked for, but game has already ended successfully, and thus not reconnecting");
            return;
        }
        // reconnecting stays true until ReconnectAfterWait has run the action, so requests in
        // those 0.2 seconds are ignored.
        if (reconnecting) {
            Debug.Log("Already reconnecting, but was asked to do it");
            return;
        }

        reconnecting = true;
        Debug.Log("Starting to reconnect, state on server " + currentState);
        if (gameStartedSuccessfully) {
            // The server reconnect attempt runs alongside the delayed action; the action does not
            // wait for it.
            StartCoroutine(WELTADORServer.Instance.ReconnectAttempt());
        }

        StartCoroutine(ReconnectAfterWait(a));
    }

    IEnumerator ReconnectAfterWait(Action a) {
        yield return new WaitForSeconds(0.2f);
        a();
        reconnecting = false;
    }

    /// <summary>
    /// Casts the raw byte to NetworkError and returns true only for Ok. On Ok it logs okMessage
    /// when one is given; otherwise it logs the prefix followed by the error name.
    /// </summary>
    public static bool CheckErrors(byte b, string errorPrefix, string okMessage = null) {
        NetworkError myError = (NetworkError)b;
        if (myError == NetworkError.Ok) {
            if (okMessage != null)
                Debug.Log(okMessage);
            return true;
        }
        Debug.Log(errorPrefix + myError);

        return false;
    }
}
