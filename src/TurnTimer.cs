/*
 * Counts down a turn clock and marks a stopped clock by storing NaN in timeLeft. Hit requests, cue
 * hits, hit-animation events and game end all stop it. EnsureClockIsRunning restarts it at the
 * full turn time only when it is stopped. On expiry it shows the timeout visual, and only a pre-v3
 * host also raises the timeout itself.
 */
using UnityEngine;

/// <summary>
/// tells when new turn can be played.
/// </summary>
public class TurnTimer : MonoBehaviour {
	public float turnTimeSecs = 30f;

	[HideInInspector]
	public float timeLeft;
	private GameState gameState;
    private IGameClient gameClient;
    private bool atLeastV3;

    void Awake () {
		gameState = IngameScene.gameState;
        gameState.OnNetworkStarted += delegate(GameObject versionRoot) {
            gameClient = versionRoot.GetComponent<IGameClient>();
            atLeastV3 = gameClient.AtLeastV3();
        };
		gameState.OnHitRequested += delegate(Vector2 v) {
			StopClock();
		};
		gameState.OnCueBallHit += StopClock;
		gameState.OnHitAnimStarted += StopClock;
		gameState.OnHitAnimDone += StopClock;
		gameState.OnGameEnded += delegate(VictoryState state) {
			StopClock();
		};
		StopClock();
	}

    void Update() {
        if (!IsClockRunning()) {
            return;
        }
        timeLeft -= Time.deltaTime;
        if (timeLeft < 0f) {
            StopClock();
            gameState.TimeOutVisual();
            bool iamHost = gameClient.isHost;
            if (iamHost && !atLeastV3) {
                gameState.TimeOut();
            }
        }
    }

    private void StartClock() {
        timeLeft = turnTimeSecs;
    }

	public void EnsureClockIsRunning() {
		if (IsClockRunning()) {
			return;
		}
		StartClock();
	}

    private void StopClock() {
        timeLeft = float.NaN;
    }

	public bool IsClockRunning() {
		return !(float.IsNaN(timeLeft));
	}

    public float GetTimeLeftPercentage() {
		if (float.IsNaN(timeLeft)) {
            // A stopped clock reads as empty on v3 and as full otherwise; a running one with 12 of
            // 30 seconds left gives 0.4.
            return atLeastV3 ? 0f : 1f;
        }
        return Mathf.Clamp01(timeLeft / turnTimeSecs);
    }
}
