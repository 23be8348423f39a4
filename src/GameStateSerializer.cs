using System;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Keeps the latest online match state in PlayerPrefs, so a host that enters the same match again
/// resumes it and sends it to the other side.
/// </summary>
public class GameStateSerializer : MonoBehaviour
{
    const string prefKey = "SavedGameState";

    GameState gameState;
    MovementRecorder movementRecorder;
    RuleMachine ruleMachine;
    TurnRecordStorage recordStorage;
    IGameClient gameClient;
    IBufferedClient bufferedClient;
    GameStateResetMessage loaded;

    void Awake()
    {
        gameState = IngameScene.gameState;
        movementRecorder = FindObjectOfType<MovementRecorder>();
        ruleMachine = FindObjectOfType<RuleMachine>();
        recordStorage = FindObjectOfType<TurnRecordStorage>();

        gameState.OnNetworkStarted += (GameObject versionRoot) => {
            gameClient = versionRoot.GetComponent<IGameClient>();
            bufferedClient = versionRoot.GetComponent<IBufferedClient>();
            bufferedClient.RegisterHandler(PoolMsgType.GameStateReset, (netMsg) => Apply(netMsg.ReadMessage<GameStateResetMessage>()));
        };
        // Each turn is saved once its outcome is applied, when the next player's realtime starts.
        gameState.OnRealtimeStarted += () => {
            if (gameClient != null && !gameClient.offline) {
                SerializeState();
            }
        };
    }

    /// <summary>
    /// Reads the saved state, if any; WasThisGameLoadedSuccessfully tells whether it is this match's.
    /// </summary>
    public void LoadEarlierGameState()
    {
        loaded = null;
        string saved = PlayerPrefs.GetString(prefKey, string.Empty);
        if (saved.Length > 0) {
            loaded = new GameStateResetMessage();
            loaded.Deserialize(new NetworkReader(Convert.FromBase64String(saved)));
            loaded.messageType = PoolMsgType.GameStateReset;
        }
    }

    public bool WasThisGameLoadedSuccessfully(long matchId)
    {
        return loaded != null && loaded.matchId == matchId;
    }

    /// <summary>
    /// Stores the ball positions, rule state, the player to shoot next and the left player's colour.
    /// </summary>
    public void SerializeState()
    {
        TurnOutcome outcome = recordStorage.Latest().outcome;
        byte player = outcome.nextPlayerIndex;
        GameStateResetMessage msg = new GameStateResetMessage() {
            arr = movementRecorder.GetBallData(),
            colorForLeftPlayer = ruleMachine.state == RuleMachine.State.ColorDecided ? ruleMachine.players[0].type : (BallType.Type?)null,
            gameState = ruleMachine.state,
            ballInHand = outcome.BallInHand,
            currentPlayerIndex = player,
            matchId = gameClient.startInfo.MatchId
        };
        NetworkWriter writer = new NetworkWriter();
        msg.Serialize(writer);
        PlayerPrefs.SetString(prefKey, Convert.ToBase64String(writer.AsArray(), 0, writer.Position));
    }

    /// <summary>
    /// Sends the loaded state to the other side, which applies it on arrival, then applies it here.
    /// </summary>
    public void SendToClients()
    {
        bufferedClient.Send(loaded);
        Apply(loaded);
    }

    void Apply(GameStateResetMessage msg)
    {
        ruleMachine.LoadGameState(msg);
        movementRecorder.LoadBallsStatus(msg);
        FindObjectOfType<BallStats>().UpdateBallStats();
        gameState.CueBallMoved();
        gameState.RealtimeStarted();
        if (msg.currentPlayerIndex == (gameClient.isHost ? 0 : 1)) {
            gameState.MyRealtimeStarted();
        } else {
            gameState.OtherPlayersRealtimeStarted();
        }
        if (msg.ballInHand) {
            gameState.BallInHand();
        }
    }
}
