/*
 * Drives turn-by-turn replay of stored records once the game has started. While a record is
 * active, each Update moves it one stage further using flags on the record: hit animation, waiting
 * for recording (and server acceptance on v3), playback, outcome, then stop. When idle, it either
 * waits for the client to start the turn timer or fetches the next unplayed record. Game-state
 * events set the flags that finish stages. After the last stored replay, realtime play is
 * announced for the next player.
 */
using UnityEngine;
using System.Collections.Generic;

public class ReplayLoop : MonoBehaviour {
    private Aiming[] aimings;
    private RuleMachine ruleMachine;

    private Replay replay;

	private bool replaying;
	private bool waitingTurnTimerStart;
	private bool gameEnded;
	private bool gameStarted;
	private int myPlayerIndex;
    private bool atLeastV3;
    private StickHitAnimation hitAnimMine;
    private MovementRecorder movementRecorder;
	private GameState gameState;
    private IGameClient gameClient;
	private TableArea table;
	private Vector2 tmp = new Vector2();
    private int cueballLayer;
    private int billiardLayer;

	void Start () {
		gameState = IngameScene.gameState;
		table = IngameScene.fullTableArea;
		replay = FindObjectOfType<Replay>();
	    movementRecorder = FindObjectOfType<MovementRecorder>();

        gameState.OnNetworkStarted += delegate(GameObject versionRoot) {
            gameClient = versionRoot.GetComponent<IGameClient>();
            atLeastV3 = gameClient.AtLeastV3();
            ruleMachine = FindObjectOfType<RuleMachine>();
            aimings = FindObjectsOfType<Aiming>();
        };

        gameState.OnGameStarted += delegate() {
			MatchStartInfoDTO startInfo = WELTADORServer.Instance.startInfo;
            if (startInfo != null) {
				// Index 0 is the server side and 1 the client; without start info, 0 is used.
				myPlayerIndex = startInfo.IsServer ? 0 : 1;
            } else {
                myPlayerIndex = 0;
            }
            gameStarted = true;
        };
        gameState.OnHitAnimDone += delegate {
            replay.current.HitAnimationFinished = true;
        };
        gameState.OnReplayDone += delegate {
            replay.current.TurnReplayFinished = true;
        };
        gameState.OnGameEnded += delegate {
            gameEnded = true;
        };
	    cueballLayer = LayerMask.NameToLayer("Cueball");
	    billiardLayer = LayerMask.NameToLayer("Billiard");
    }

	void Update () {
		if (gameEnded) {
			return;
		}
		if (!gameStarted) {
			return;
		}
		if (replaying) {
			UpdateReplaying();
		} else {
			if (waitingTurnTimerStart) {
				// The client's return value is stored, so the loop keeps waiting while it returns
				// true.
				waitingTurnTimerStart = gameClient.PossiblyStartTurnTimer ();
			} else if (replay.UnplayedReplaysExist () && replay.current.outcome.GameEnded () == false) {
				this.replay.FetchNext ();
				replay.TriggerReplayEvents (myPlayerIndex);
				replaying = true;
				waitingTurnTimerStart = false;
			}
		}
	}

	private void UpdateReplaying() {
        
        FullTurnRecord current = replay.current;
        if (current.HitAnimationStarted == false) { //Start
			StartReplay(current);
            return;
        }
		// A timed-out turn skips playback: the stick animation is rolled back, physics is reset
		// from graphics, and the record is marked both started and finished before ReplayDone is
		// raised.
		if (current.outcome.Timeout && !current.TurnReplayFinished) {
            if (hitAnimMine == null)
                hitAnimMine = Aiming.GetMyAiming().GetComponent<StickHitAnimation>();
            hitAnimMine.Rollback();
            RollbackPhysicsToGraphics(current);
            replay.current.TurnReplayStarted = true;
            replay.current.TurnReplayFinished = true;
            gameState.ReplayDone();
            return;
        }
        // Nothing advances until the hit animation and recording are both done; v3 also needs
        // server acceptance.
        if (current.HitAnimationFinished == false || current.RecordingFinished == false) {
            return;
        }
		if (atLeastV3 && current.ServerAccepted == false) {
			return;
		}

		//Process the consecutive nver ending stages of the replay:
		//start replay -> wait for it to finish -> do outcome -> destroy current and fetch next -> repeat

		if (current.TurnReplayStarted == false) {
            replay.current.TurnReplayStarted = true;
            replay.CountTotalFrames();
            replay.StartReplay();
        } else { //replay playing records has started. Check if it's done
		if (current.TurnReplayFinished) {
                if (!current.OutcomeDone) {
                    current.OutcomeDone = true;

                    if (atLeastV3) {
                        replay.TurnOutcomeClient();
                    } else { //v2
                        // On v2, player index 0 takes the server outcome path; v3 always takes the
                        // client path.
                        if (myPlayerIndex == 0) { //isServer
                            replay.TurnOutcomeServer();
                        } else {
                            replay.TurnOutcomeClient();
                        }
                    }
                } else { //Replay and Outcome are done. Stop replaying this specific turn (until the next turn is reached)
                    StopReplay();
                }
            }
        }
    }

    /// <summary>
    /// Moves every ball's physics to its graphics position, and gives balls pocketed in this record
    /// their colliders back along with the Cueball layer (index 0) or the Billiard layer.
    /// </summary>
    private void RollbackPhysicsToGraphics(FullTurnRecord current) {
        Debug.Log("rolling back");
        var stats = movementRecorder.ballStats;
        for (int i = 0; i < stats.Length; i++) {
            stats[i].link.UpdatePhysicsPos();
        }

        
        for (int i = 0; i < current.pocketed.Count; i++) {
            var record = current.pocketed[i];
            var b = stats[record.ballIdx].link;
            b.EnableColliders(true);
            int layerToApply = record.ballIdx == 0 ? cueballLayer : billiardLayer;
            b.SetLayerAll(layerToApply);
        }
    }

    /// <summary>
    /// A timed-out record is marked finished at once and HitAnimDone is raised without playing the
    /// animation.
    /// </summary>
    private void StartReplay(FullTurnRecord current) {
        current.HitAnimationStarted = true;
		if (current.outcome.Timeout) {
			current.HitAnimationFinished = true;
			gameState.HitAnimDone();
			return;
		}
		if (atLeastV3) {
            SetCueBallToStartPos(current);
        }
		gameState.HitAnimStarted();
    }

    /// <summary>
    /// Places the cue ball's graphics and gloss at its first recorded position, converted from
    /// table to world space, and refreshes every aiming to match; physics is left as it was.
    /// </summary>
    private void SetCueBallToStartPos(FullTurnRecord current) {
		Vector2? startPos = current.GetFirstCueballPos();
		if (startPos == null) {
			Debug.LogError("Couldn't find cue ball pos from the recording!");
			return;
		}
        tmp.Set(startPos.Value.x, startPos.Value.y);
        table.ToWorld(ref tmp);
        ruleMachine.cueBallLink.graphics.transform.position = tmp;
        ruleMachine.cueBallLink.gloss.transform.position = tmp;
        for (int i = 0; i < aimings.Length; i++) {
            aimings[i].UpdatePos();
        }
    }

	public void StopReplay() {
		replaying = false;
		// Realtime play is announced only after the last stored replay, and only when the game has
		// not ended.
		if (replay.UnplayedReplaysExist() == false && replay.current.outcome.GameEnded() == false) {
			replay.TriggerRealtimeEvents(myPlayerIndex);
            waitingTurnTimerStart = true;
		}
	}
}

/// <summary>
/// One ball's recorded positions over a turn. Replay finds the surrounding records with first and
/// last matches on frame, which relies on records being in frame order.
/// </summary>
public class SingleBallRecord {
	public byte ballIdx;
	public List<Record> records;
	public SingleBallRecord () {
		ballIdx = 0;
		records = new List<Record>(30);
	}

	public SingleBallRecord (byte ballIdx) {
		this.ballIdx = ballIdx;
		records = new List<Record>(30);
	}
}
