/*
 * Limits how long this client's replay of the host's shot may run once the other player's realtime
 * turn starts. Start wires handlers only when a game starts online with the server component
 * active. The limiter is enabled when the other player's realtime turn starts, and disabled on cue
 * ball hit, timeout or game end. Update then compares elapsed time against the current record's
 * estimate.
 */
using UnityEngine;

public class ClientReplayTimeLimiter : MonoBehaviour {
    GameState gameState;
    Replay replay;

    void Start () {
        gameState = IngameScene.gameState;
        IGameClient gameClient = GetComponent<IGameClient>();
        MatchConnectorServer server = GetComponent<MatchConnectorServer>();
        replay = FindObjectOfType<Replay>();

        gameState.OnGameStarted += () => {
            if (gameClient.offline) {//Not limiting when on offline
                return;
            }

            if (!server.active) {
                return;
            }

            gameState.OnOtherPlayersRealtimeStarted += () => {
                Debug.Log("ClientReplayTimeLimiter enabled");
                enabled = true;
            };

            GameState.StateChange disable = () => {
                Debug.Log("ClientReplayTimeLimiter disabled");
                enabled = false;
            };

            gameState.OnCueBallHit += disable;
            gameState.OnTimeOut += disable;
            gameState.OnGameEnded += (VictoryState state) => {
                disable();
            };
        };
    }

    void Update() {
        FullTurnRecord r = replay.current;

        // Once the turn timer has started, the limit is no longer needed, so the component
        // disables itself.
        if (r.TurnTimerStarted) {
            //Host's replay time is already up--don't break for client anymore
            enabled = false;
            return;
        }

        // Unscaled time ignores Time.timeScale; with recording done at 10.0 s and an estimate of
        // 3.0 s, the replay is cut at about 13.0 s.
        if (Time.unscaledTime - r.TimeStampRecordingDone > r.EstimatedMaxReplayTime) {
            Debug.Log("ClientReplayTimeLimiter breaking client's replay time");
            r.ClientReplayFinished = true;
            enabled = false;
        }
    }
}
