/*
 * Turns a timeout for a turn into a finished turn record. Handler 1001 on the buffered client
 * reads a TimeoutMessage, looks up that turn's record and fills it in. The record is reset, or a
 * new one is added, and then marked finished, accepted and timed out, with ball in hand for the
 * other player and a cue ball position from the rules. When the local player's turn starts after a
 * timeout, that position is converted to world space and handed to the game client's sending
 * lerper.
 */
using UnityEngine;

public class WELTADORTimeout : MonoBehaviour {
    /// <summary>
    /// Player indices: 0 for the server side and 1 for the client.
    /// </summary>
    const byte server = 0;
    const byte client = 1;
    TurnRecordStorage recordStorage;
    GameState gameState;
    RuleMachine ruleMachine;
    public TableArea table;
    IGameClient gameClient;

    void Awake() {
        recordStorage = FindObjectOfType<TurnRecordStorage>();
        ruleMachine = FindObjectOfType<RuleMachine>();
        gameClient = GetComponent<IGameClient>();
        gameState = IngameScene.gameState;
    }
    void Start() {
        GetComponent<IBufferedClient>().RegisterHandler(1001, OnTimeout);
        gameState.OnMyRealtimeStarted += OnMyRealtimeStarted;
    }
    void OnMyRealtimeStarted() {
        TurnOutcome outcome = recordStorage.Latest().outcome;
        if (!outcome.Timeout)
            return;
        tmp.Set(outcome.nextCueBallPos.x, outcome.nextCueBallPos.y);
        table.ToWorld(ref tmp);
        gameClient.UpdateSendingLerperPos(tmp);
    }
    void OnTimeout(NetworkReaderMessage netMsg) {
        TimeoutMessage tm = netMsg.ReadMessage<TimeoutMessage>();
        // A null record here makes OnTimeout append a new one.
        FullTurnRecord record = recordStorage.ElementAtOrDefault(tm.turn);
        OnTimeout(record);
    }
    /// <summary>
    /// Reused buffer for OnMyRealtimeStarted, so no new Vector2 is made on each call.
    /// </summary>
    Vector2 tmp = new Vector2();
    public void OnTimeout(FullTurnRecord record) {
        if (record == null) {
            record = recordStorage.Add();
        }
        else
            record.Reset();

        record.RecordingFinished = true;
        record.ServerAccepted = true;
        record.outcome.Timeout = true;
        // On the break the ball goes back to its start point; otherwise any free spot on the
        // table is used.
        if (ruleMachine.state == RuleMachine.State.Break)
            record.outcome.nextCueBallPos = ruleMachine.cueBallStartingPos.position;
        else
            record.outcome.nextCueBallPos = ruleMachine.GetFreePositionFromTable();

        // Example: current player 0 (server) gives next player 1 (client); any other index gives
        // 0.
        record.outcome.nextPlayerIndex = (record.outcome.currentPlayerIndex == server) ? client : server;
        Debug.Log(record.outcome.currentPlayerIndex + " -> " + record.outcome.nextPlayerIndex);
        record.outcome.BallInHand = true;
        // The position is picked in world space and stored in table space; OnMyRealtimeStarted
        // converts it back.
        table.ToTableSpace(ref record.outcome.nextCueBallPos);
    }
}
