/*
 * Records a pool shot's ball motion during physics steps and shares positions and finished turns
 * over the network. Awake pairs each ball's Rigidbody2D with its velocity listener and helper
 * components in a BallStats array ordered by ball number, then subscribes to game-state events
 * once players connect. A cue-ball hit starts a new FullTurnRecord with time sped up. Each
 * FixedUpdate checks collisions, stores sparse table-space positions, pocketings and collision
 * sounds, then applies friction, impulse and spin. When balls stop, final positions are appended
 * and the record is finalized. Incoming turn and position messages fill a new record or move balls
 * directly.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class MovementRecorder : MonoBehaviour
{
    /// <summary>
    /// Time.timeScale used from the cue hit until the balls stop, so the shot is simulated at eight
    /// times the normal game-time rate.
    /// </summary>
    private float timeSpeedUp = 8f;
    /// <summary>
    /// Maps the relative velocity magnitude of a collision to the volume stored in its
    /// CollisionRecord.
    /// </summary>
    public AnimationCurve collisionMagnitudeToVolume;

    private GameState gameState;

    /// <summary>
    /// Balls reported pocketed by physics during the current step; emptied at the end of every
    /// recorded FixedUpdate.
    /// </summary>
    private List<GameObject> pocketedThisStep;

    /// <summary>
    /// Holds at most one entry per ball GameObject per step, because OnBallHit checks
    /// ColliderContains before adding; feeds the collision sound records.
    /// </summary>
    private List<CollisionData> collisionThisStepBalls;

    private TableArea table;

    /// <summary>
    /// Counts records added only because too many frames passed since a ball's last record; read
    /// only by PrintDebugSavings.
    /// </summary>
    private int recordingsBetweenPoints;

    private float lastHitStrength;

    private float lastHitAngle;

    public int maxFramesBetweenRecords = 35;

    /// <summary>
    /// Index i is the ball whose BallType.number sorts i-th; RecordFrame and the network messages
    /// use this index as the ball index.
    /// </summary>
    [HideInInspector]
    public BallStats[] ballStats;

    /// <summary>
    /// Reset to 0 on each cue hit and replay end, and set to the record's last frame after
    /// recording or receiving a turn.
    /// </summary>
    public short frameCounter { get; private set; }
    public bool recording { get; private set; }

    // it's an unity object, so no reassignment
    private TurnRecordStorage recordStorage;

    /// <summary>
    /// Replaced by recordStorage.Add() at every cue hit and every received turn, so it always
    /// points at the latest shot.
    /// </summary>
    public FullTurnRecord fullTurnRecord { get; private set; }

    /// <summary>
    /// Scratch vector reused for table-space conversions to avoid a new local each time.
    /// </summary>
    private Vector3 tmp;

    /// <summary>
    /// Set by the OnNetworkStarted handler; the OnPlayersConnected handler and the message handlers
    /// rely on it being set first.
    /// </summary>
    private IGameClient gameClient;
    private IBufferedClient bufferedClient;
    private Vector2 lastballHitLocation;

    private int pocketedLayer;

    private BallRowPositioner[] ballRows;

    private RuleMachine ruleMachine;

    private void Awake()
    {

        ballRows = FindObjectsOfType<BallRowPositioner>();

        var ballsListener = FindObjectOfType<BallMovementListener>().gameObject;

        recordStorage = FindObjectOfType<TurnRecordStorage>();
        fullTurnRecord = recordStorage.Latest();

        pocketedLayer = LayerMask.NameToLayer("Pocketed");

        gameState = IngameScene.gameState;

        ruleMachine = FindObjectOfType<RuleMachine>();
        // Both arrays come from children of the balls listener object; ballStats is sized by
        // rig2ds and indexes the listener array with the same i.
        var rig2ds = ballsListener.GetComponentsInChildren<Rigidbody2D>();
        var ballVelocityChangerListeners = ballsListener.GetComponentsInChildren<BallVelocityChangerListener>();

        // ensure sorted order between rigidbodies and velocitylisteners

        Array.Sort(rig2ds, (a, b) => (a.GetComponent<BallType>().number - b.GetComponent<BallType>().number));
        // Both sorts use the same key, so slot i of each array is the same ball; without this a
        // rigidbody could be paired with another ball's listener and spin.
        Array.Sort(ballVelocityChangerListeners, (a, b) => (a.GetComponent<BallType>().number - b.GetComponent<BallType>().number));

        ballStats = new BallStats[rig2ds.Length];
        for (var i = 0; i < ballStats.Length; i++)
        {
            ballStats[i] = new BallStats();
            ballStats[i].r2 = rig2ds[i];
            ballStats[i].coll = ballVelocityChangerListeners[i];
            ballStats[i].friction = ballVelocityChangerListeners[i].GetComponent<Friction>();
            ballStats[i].postCollisionImpulse = ballVelocityChangerListeners[i].GetComponent<PostCollisionImpulse>();
            ballStats[i].spin = ballVelocityChangerListeners[i].GetComponent<Spin>();
            ballStats[i].go = ballStats[i].coll.gameObject;
            ballStats[i].transform = ballStats[i].go.transform;
            ballStats[i].link = ballStats[i].go.GetComponentInParent<BallLink>();
            ballStats[i].type = ballStats[i].go.GetComponent<BallType>();
        }

        // Marks every ball as already stopped, so a ball resting at the start is not recorded as
        // having just stopped.
        ResetLastFrameMarkers();

        table = IngameScene.fullTableArea;

        // Stores the client interfaces from the network root; needed before OnPlayersConnected
        // runs.
        gameState.OnNetworkStarted += (versionRoot) =>
        {
            gameClient = versionRoot.GetComponent<IGameClient>();
            bufferedClient = versionRoot.GetComponent<IBufferedClient>();
        };

        // Protocol V3 or later uses one setup that both records and accepts turns; older versions
        // record only on the host and only receive on clients.
        gameState.OnPlayersConnected += () =>
        {
            if (gameClient.AtLeastV3())
                AwakeCombined();
            else
            {
                if (gameClient.isHost)
                    AwakeMaster();
                else
                    AwakeClient();
            }
        };
    }

    /// <summary>
    /// Builds an angle in degrees from 0 to 360 measured counterclockwise from +x. Vector2.Angle is
    /// unsigned (0 to 180), so the cross product's z sign picks the lower half. Example: v = (0,
    /// -1) gives Angle 90 and cross z = -1, so lastHitAngle becomes 270. The values are copied into
    /// the record on the next cue-ball hit.
    /// </summary>
    public void StoreHitData(Vector2 v, Vector2 ballHitLocation)
    {
        lastHitStrength = v.magnitude;
        lastHitAngle = Vector2.Angle(Vector2.right, v);

        var crossProduct = Vector3.Cross(Vector2.right, v);
        lastballHitLocation = ballHitLocation;

        if (crossProduct.z < 0f)
            lastHitAngle = 360f - lastHitAngle;
    }

    private void ResetLastFrameMarkers()
    {
        for (var i = 0; i < ballStats.Length; i++)
        {
            ballStats[i].stoppedLastFrame = true;
            ballStats[i].coll.collisionDetected = false;
        }
    }

    /// <summary>
    /// Only receives: it never sets recording, so FixedUpdate returns at once, and the per-step
    /// lists are not created on this path.
    /// </summary>
    private void AwakeClient()
    {
        gameState.OnReplayDone += () =>
        {
            frameCounter = 0;
        };

        bufferedClient.RegisterHandler(PoolMsgType.TurnRecording, OnDeserializeTurn);
        bufferedClient.RegisterHandler(PoolMsgType.FullPosSync, OnDeserializePosSync);
    }


    /// <summary>
    /// Subscribes the same recording handlers as AwakeMaster and additionally registers the turn
    /// and position message handlers.
    /// </summary>
    private void AwakeCombined()
    {

        gameState.OnCueBallHit += () =>
        {
            Time.timeScale = timeSpeedUp;
            frameCounter = 0;
            recording = true;
            collisions = 0;
            recordingsBetweenPoints = 0;
            ResetLastFrameMarkers();
            // A new record per shot; the strength, angle and hit location come from the last
            // StoreHitData call.
            fullTurnRecord = recordStorage.Add();
            fullTurnRecord.hitStrength = lastHitStrength;
            fullTurnRecord.hitAngle = lastHitAngle;
            fullTurnRecord.ballHitLocation = lastballHitLocation;
        };

        gameState.OnBallsStoppedMoving += () =>
        {
            Time.timeScale = 1.0f;
            recording = false;
            // AddFinalFrameRecords must run before frameCounter is overwritten, since it stamps
            // the final records with the current frame.
            AddFinalFrameRecords();
            frameCounter = fullTurnRecord.GetLastFrame(); // this makes replay possible to not play until the set move time
            fullTurnRecord.RecordingFinished = true;
            fullTurnRecord.EstimateReplayTime();
            fullTurnRecord.TimeStampRecordingDone = Time.time;
            // Hands the record on only after it is marked finished and its replay time estimated.
            gameState.RecordingDone(fullTurnRecord);
        };

        gameState.OnBallPocketedPhysics += (ball) =>
        {
            pocketedThisStep.Add(ball.physics);
        };

        gameState.OnBallHit += (ball, deltaV) =>
        {
            // Stores the first non-cue ball struck; hits on the cue ball itself leave the first
            // hit unset. The frame is the current, not yet incremented, frameCounter.
            if (!fullTurnRecord.FirstHitRecorded())
            {
                var bt = ball.GetComponentInChildren<BallType>();
                if (bt.ballType != BallType.Type.Cue)
                {
                    fullTurnRecord.firstHitIdx = (byte)bt.number;
                    fullTurnRecord.firstHitFrame = frameCounter;
                }
            }

            // Keeps the first deltaV reported for a ball in this step and ignores later ones.
            if (!ColliderContains(collisionThisStepBalls, ball.physics))
            {
                collisionThisStepBalls.Add(new CollisionData()
                {
                    go = ball.physics,
                    relativeVelocity = deltaV,
                    pocketed = ball.IsPocketed()
                });
            }
        };

        // Created after the subscriptions, but those handlers only run once physics events fire,
        // by which time the lists exist.
        this.pocketedThisStep = new List<GameObject>(16);
        this.collisionThisStepBalls = new List<CollisionData>(64);

        gameState.OnReplayDone += () =>
        {
            frameCounter = 0;
        };

        bufferedClient.RegisterHandler(PoolMsgType.TurnRecording, OnDeserializeTurn);
        bufferedClient.RegisterHandler(PoolMsgType.FullPosSync, OnDeserializePosSync);
    }

    private void AwakeMaster()
    {

        gameState.OnCueBallHit += () =>
        {
            Time.timeScale = timeSpeedUp;
            frameCounter = 0;
            recording = true;
            collisions = 0;
            recordingsBetweenPoints = 0;
            ResetLastFrameMarkers();
            fullTurnRecord = recordStorage.Add();
            fullTurnRecord.hitStrength = lastHitStrength;
            fullTurnRecord.hitAngle = lastHitAngle;
            fullTurnRecord.ballHitLocation = lastballHitLocation;
        };

        gameState.OnBallsStoppedMoving += () =>
        {
            Time.timeScale = 1.0f;
            recording = false;
            AddFinalFrameRecords();
            frameCounter = fullTurnRecord.GetLastFrame(); // this makes replay possible to not play until the set move time
            fullTurnRecord.RecordingFinished = true;
            fullTurnRecord.EstimateReplayTime();
            fullTurnRecord.TimeStampRecordingDone = Time.time;
            gameState.RecordingDone(fullTurnRecord);
        };

        gameState.OnBallPocketedPhysics += (ball) =>
        {
            pocketedThisStep.Add(ball.physics);
        };

        gameState.OnBallHit += (ball, deltaV) =>
        {
            if (!fullTurnRecord.FirstHitRecorded())
            {
                var bt = ball.GetComponentInChildren<BallType>();
                if (bt.ballType != BallType.Type.Cue)
                {
                    fullTurnRecord.firstHitIdx = (byte)bt.number;
                    fullTurnRecord.firstHitFrame = frameCounter;
                }
            }

            if (!ColliderContains(collisionThisStepBalls, ball.physics))
            {
                collisionThisStepBalls.Add(new CollisionData()
                {
                    go = ball.physics,
                    relativeVelocity = deltaV,
                    pocketed = ball.IsPocketed()
                });
            }
        };

        this.pocketedThisStep = new List<GameObject>(16);
        this.collisionThisStepBalls = new List<CollisionData>(64);
    }

    /// <summary>
    /// Linear search matching CollisionData by GameObject reference.
    /// </summary>
    private bool ColliderContains(List<CollisionData> list, GameObject go)
    {
        return list.FirstOrDefault(c => c.go == go) != null;
    }


    /// <summary>
    /// Sends the serialized current record and attaches the record object to the message.
    /// </summary>
    public void Transfer()
    {
        var data = fullTurnRecord.Serialize();
        bufferedClient.Send(new ByteMessage() { b = data, messageType = PoolMsgType.TurnRecording, RelatedRecord = fullTurnRecord });
    }

    /// <summary>
    /// Logs size estimates: the old format is taken as 10 bytes per frame, records after a ball's
    /// pocketing frame as 10 bytes each, and gap-fill records at 6 bytes against 2 bytes for the
    /// rest.
    /// </summary>
    private void PrintDebugSavings(int newByteLength)
    {
        // for debug only
        var oldByteLength = 10 * frameCounter;
        Debug.Log(collisions + " collisions vs " + frameCounter + " frames, " + newByteLength + " vs " + oldByteLength + " bytes (" + newByteLength / (float)oldByteLength + ")");

        var obsoleteRecords = 0;
        foreach (PocketingRecord pocketRec in fullTurnRecord.pocketed)
        {
            obsoleteRecords += fullTurnRecord.records.First(r => r.ballIdx == pocketRec.ballIdx).records.Count(r => r.frame > pocketRec.frame);
        }
        var saving2ByteSize = 10 * obsoleteRecords;

        Debug.Log("By skipping collision data in pockets we could save further " + saving2ByteSize + " bytes (" + saving2ByteSize / (float)newByteLength + ")");

        var numSingleRecords = fullTurnRecord.CountTotalRecords() - recordingsBetweenPoints;
        var smallFormat = numSingleRecords * 2;
        var bigFormat = recordingsBetweenPoints * 6;
        var bigFormatPenalty = bigFormat - smallFormat;

        Debug.Log("1d change would save us " + bigFormatPenalty + " bytes (" + bigFormatPenalty / (float)newByteLength + ")");
    }

    /// <summary>
    /// Appends one closing record per ball at the current frame. Balls with no records are skipped,
    /// as are balls whose last record is already at this frame or at the same x and y.
    /// </summary>
    private void AddFinalFrameRecords()
    {
        for (byte i = 0; i < ballStats.Length; i++)
        {
            var lastRecord = fullTurnRecord.GetLastRecord(i);
            if (lastRecord == null)
                continue;

            if (lastRecord.frame == frameCounter)
                continue;

            var transform = ballStats[i].transform;
            tmp = transform.position;
            table.ToTableSpace(ref tmp);

            if (lastRecord.pos.x == tmp.x && lastRecord.pos.y == tmp.y)
            {
                // some times the records are catched up until the point of clearing
                continue;
            }

            fullTurnRecord.AddToRecords(i, new Record() { frame = frameCounter, pos = tmp });
        }
    }

    /// <summary>
    /// Counts collision-triggered records per shot; reset on cue hit and only logged.
    /// </summary>
    private int collisions;

    /// <summary>
    /// Order matters: collision checks and the spin angle run before RecordFrame so it sees this
    /// step's collision flags. Velocity changes come after, then the velocity is stored, the flag
    /// cleared and lastFramePos saved for the next step's pre-collision record.
    /// </summary>
    private void FixedUpdate()
    {
        if (!recording)
            return;

        // === recording functionality ===
        for (var i = 0; i < ballStats.Length; i++)
        {
            ballStats[i].coll.CheckForCollisions();
            ballStats[i].spin.StoreAngleEffect(); // stored here to make it framerate dependant
        }

        RecordFrame();
        // ===============================

        for (byte i = 0; i < ballStats.Length; i++)
        {
            var ballStat = ballStats[i];

            ballStat.friction.ApplyFriction();

            // PostCollisionImpulse is optional per ball; friction and spin are used without a null
            // check.
            if (ballStat.postCollisionImpulse != null)
                ballStat.postCollisionImpulse.ApplyImpulse();

            ballStat.spin.ApplySpin();

            ballStats[i].coll.StoreVelocity();
            ballStats[i].coll.collisionDetected = false;

            ballStats[i].lastFramePos = ballStats[i].transform.position;
        }

        pocketedThisStep.Clear();
        collisionThisStepBalls.Clear();
    }

    /// <summary>
    /// Decides per ball whether to store a position: it just came to rest, it collided, it is ball
    /// 0 on frame 0, or it moved after a long gap. Pocketings and the step's collision sound are
    /// stored too, and the frame counter then advances.
    /// </summary>
    private void RecordFrame()
    {
        for (byte i = 0; i < ballStats.Length; i++)
        {
            var go = ballStats[i].coll.gameObject;

            if (pocketedThisStep.Contains(go))
            {
                fullTurnRecord.pocketed.Add(new PocketingRecord()
                {
                    ballIdx = i,
                    frame = frameCounter
                });
            }

            var shouldBeRecorded = false;

            var vel = ballStats[i].r2.velocity;

            // Only an exact zero velocity counts as stopped, and only the first stopped frame is
            // recorded.
            if (vel.magnitude <= 0f)
            {
                if (!ballStats[i].stoppedLastFrame)
                {
                    shouldBeRecorded = true;
                    ballStats[i].stoppedLastFrame = true;
                }
                // else don't record because the ball already stopped and hasn't been recorded since
            }
            else
            {
                ballStats[i].stoppedLastFrame = false;
            }

            if (ballStats[i].coll.collisionDetected)
            {
                shouldBeRecorded = true;
                collisions++;

                // A collision also stores the previous step's position at frame - 1, so the path
                // has a point just before impact. This is skipped on frame 0, when the ball has no
                // record yet, or when it has not moved since the last step.
                if (frameCounter > 0)
                {
                    var last = fullTurnRecord.GetLastRecord(i);
                    if (last != null)
                    {
                        var transformPosition = go.transform.position;
                        if (!transformPosition.Equals(this.ballStats[i].lastFramePos))
                        {
                            tmp = this.ballStats[i].lastFramePos;
                            table.ToTableSpace(ref tmp);
                            fullTurnRecord.AddToRecords(i, new Record()
                            {
                                pos = tmp,
                                frame = (short)(frameCounter - 1)
                            });
                        }
                    }
                }
            }

            // Only ball 0 is forced on the first frame; a resting ball counts as already stopped,
            // so other balls get their first record at their first collision.
            if (frameCounter == 0 && i == 0)
            {
                shouldBeRecorded = true;
            }

            if (!shouldBeRecorded)
            {
                // make sure there's a minimum of records, ball might lose single records during collisions for example
                var last = fullTurnRecord.GetLastRecord(i);
                if (last != null)
                {
                    var framesSinceLast = frameCounter - last.frame;
                    // Fires once more than maxFramesBetweenRecords frames lie strictly between
                    // records. Example: last record at frame 10, now frame 47: 37 - 1 = 36 > 35,
                    // so a record is added if the ball moved.
                    if ((framesSinceLast - 1) > maxFramesBetweenRecords)
                    {
                        // genuine check if there were no records during the last secs
                        var currentPos = go.transform.position;
                        table.ToTableSpace(ref currentPos);
                        // Only x and y are compared, in table space, matching the stored record
                        // position.
                        if (currentPos.x != last.pos.x || currentPos.y != last.pos.y)
                        {
                            shouldBeRecorded = true;
                            recordingsBetweenPoints++;
                        }
                    }
                }
            }

            if (shouldBeRecorded)
            {
                var tableSpace = go.transform.position;
                this.table.ToTableSpace(ref tableSpace);
                fullTurnRecord.AddToRecords(i, new Record()
                {
                    pos = tableSpace,
                    frame = frameCounter
                });
            }

        }

        // With several colliders, the loudest non-pocketed one (largest relative velocity) goes
        // into the ball collision sounds. A single collider is stored as a cushion collision, and
        // the rule machine is told of a cushion hit even if that ball is pocketed.
        if (collisionThisStepBalls.Count > 1)
        {
            var orderedBallCollisions = collisionThisStepBalls.Where(collision => !collision.pocketed).OrderByDescending(collision => collision.relativeVelocity.SqrMagnitude());
            if (orderedBallCollisions.Count() > 0)
                RecordCollisionSound(orderedBallCollisions.First(), collisionMagnitudeToVolume, fullTurnRecord.collisionsBalls, frameCounter);
        }
        else
            if (collisionThisStepBalls.Count == 1)
        {
            if (!collisionThisStepBalls.First().pocketed)
                RecordCollisionSound(collisionThisStepBalls.First(), collisionMagnitudeToVolume, fullTurnRecord.collisionsCushions, frameCounter);
            ruleMachine.CushionHit();
        }



        // Incremented only after all balls are handled, so every record of this step shares one
        // frame number.
        ++frameCounter;
    }

    /// <summary>
    /// Adds one sound record with the curve's volume for the collision's relative speed at the
    /// given frame.
    /// </summary>
    private static void RecordCollisionSound(CollisionData collData, AnimationCurve magnitudeToVolume, List<CollisionRecord> results, short frameCounter)
    {
        var volume = magnitudeToVolume.Evaluate(collData.relativeVelocity.magnitude);

        results.Add(new CollisionRecord()
        {
            frame = frameCounter,
            volume = volume
        });
    }

    public void SyncAllPositionsImmediately()
    {
        bufferedClient.Send(GetPositionsMessage());
    }

    /// <summary>
    /// Positions are converted to table space, in ball-number order, for the FullPosSync message.
    /// </summary>
    public VecArrMessage GetPositionsMessage()
    {
        var vecs = new Vector3[ballStats.Length];

        for (var i = 0; i < ballStats.Length; i++)
        {
            vecs[i] = ballStats[i].transform.position;
            table.ToTableSpace(ref vecs[i]);
        }
        return new VecArrMessage()
        {
            arr = vecs,
            messageType = PoolMsgType.FullPosSync
        };
    }

    /// <summary>
    /// A pocketed cue ball is reported at the outcome's next cue-ball position; other balls report
    /// their current position and pocketed state.
    /// </summary>
    public GameStateResetMessage.BallData[] GetBallData()
    {
        var data = new GameStateResetMessage.BallData[ballStats.Length];

        for (var i = 0; i < ballStats.Length; i++)
        {
            var pocketed = ballStats[i].link.IsPocketed();
            Vector3 vec;
            if (pocketed && ballStats[i].type.ballType == BallType.Type.Cue)
            {
                vec = fullTurnRecord.outcome.nextCueBallPos;
                pocketed = false; // else the cueball would be disabled on rollback
            }
            else
                vec = ballStats[i].transform.position;

            data[i] = new GameStateResetMessage.BallData()
            {
                number = i,
                pos = vec,
                pocketed = pocketed
            };

            // Converts the stored entry in place after it is placed in the array.
            table.ToTableSpace(ref data[i].pos);
        }
        return data;
    }

    /// <summary>
    /// Ignores a null array and applies only the first min(lengths) entries, so extra entries are
    /// dropped and missing balls keep their positions.
    /// </summary>
    private void OnDeserializePosSync(NetworkReaderMessage netMsg)
    {
        var newMsg = netMsg.ReadMessage<VecArrMessage>();
        var vecs = newMsg.arr;
        if (vecs == null)
            return;
        var count = Math.Min(vecs.Length, ballStats.Length);
        for (var i = 0; i < count; i++)
        {
            table.ToWorld(ref vecs[i]);
            ballStats[i].transform.position = vecs[i];
            ballStats[i].link.UpdateGraphicsPos();
        }
    }

    /// <summary>
    /// Stores the received bytes as a new finished record, marked as accepted by the server.
    /// </summary>
    private void OnDeserializeTurn(NetworkReaderMessage netMsg)
    {
        var newMsg = netMsg.ReadMessage<ByteMessage>();
        var bytes = newMsg.b;
        fullTurnRecord = recordStorage.Add();
        fullTurnRecord.Deserialize(bytes);
        frameCounter = fullTurnRecord.GetLastFrame(); // this makes replay possible to not play until the set move time
        fullTurnRecord.RecordingFinished = true;
        fullTurnRecord.ServerAccepted = true;
    }

    /// <summary>
    /// Entries with an out-of-range ball number are skipped; pocketed balls are hidden, moved to
    /// the pocketed layer and lose their colliders. Non-pocketed balls are only moved, not
    /// re-shown.
    /// </summary>
    public void SetBallPositions(GameStateResetMessage msg)
    {
        for (var i = 0; i < msg.arr.Length; i++)
        {
            var d = msg.arr[i];
            if (d.number < 0 || d.number >= ballStats.Length)
                continue;
            var vec = d.pos;
            table.ToWorld(ref vec);
            var b = ballStats[d.number];
            b.transform.position = vec;

            if (d.pocketed)
            {
                b.link.Show(false);
                b.link.SetLayerAll(pocketedLayer);
                b.link.EnableColliders(false);
            }

            b.link.UpdateGraphicsPos();

            b.link.graphics.transform.rotation = UnityEngine.Random.rotation; // HACK for more ballmix
        }
    }

    /// <summary>
    /// Same as SetBallPositions, but also tells every ball row about each pocketed ball.
    /// </summary>
    public void LoadBallsStatus(GameStateResetMessage msg)
    {
        for (var i = 0; i < msg.arr.Length; i++)
        {
            var d = msg.arr[i];
            if (d.number < 0 || d.number >= ballStats.Length)
                continue;
            table.ToWorld(ref d.pos);
            var b = ballStats[d.number];
            b.transform.position = d.pos;

            if (d.pocketed)
            {
                b.link.Show(false);
                b.link.SetLayerAll(pocketedLayer);
                b.link.EnableColliders(false);

                for (var j = 0; j < ballRows.Length; j++)
                {
                    ballRows[j].OnBallPocketed(b.link);
                }
            }

            b.link.UpdateGraphicsPos();
            b.link.graphics.transform.rotation = UnityEngine.Random.rotation; // HACK for more ballmix
        }
    }

    /// <summary>
    /// Restores normal time so the speed-up does not persist if this object is destroyed
    /// mid-recording.
    /// </summary>
    private void OnDestroy()
    {
        Time.timeScale = 1f;
    }


    /// <summary>
    /// Asks each ball's link to update its physics position, in ball-number order.
    /// </summary>
    public void RollbackPhysicsToGraphics()
    {
        for (var i = 0; i < ballStats.Length; i++)
        {
            ballStats[i].link.UpdatePhysicsPos();
        }
    }

    /// <summary>
    /// Cached components per ball plus two per-step values: stoppedLastFrame and lastFramePos.
    /// </summary>
    public class BallStats
    {
        public Rigidbody2D r2;
        public BallVelocityChangerListener coll;
        public Friction friction;
        public PostCollisionImpulse postCollisionImpulse;
        public Spin spin;
        public bool stoppedLastFrame;
        public Vector3 lastFramePos;
        public GameObject go;
        public Transform transform;
        public BallLink link;
        public BallType type;
    }

    /// <summary>
    /// One ball's collision in a step: its physics object, the velocity change reported by
    /// OnBallHit, and whether it was pocketed then.
    /// </summary>
    private class CollisionData
    {
        public GameObject go;
        public Vector2 relativeVelocity;
        public bool pocketed;
    }
}

/// <summary>
/// Ball index into ballStats and the frame on which the ball was pocketed.
/// </summary>
public class PocketingRecord
{
    public byte ballIdx;
    public short frame;
}

/// <summary>
/// Table-space position at a frame; only x and y are kept when a Vector3 is assigned.
/// </summary>
public class Record
{
    public Vector2 pos;
    public short frame;
}
