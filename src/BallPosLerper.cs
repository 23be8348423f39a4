/*
 * Keeps the cue ball's position in step across the network. The owning side (isMine) pushes each
 * changed position, converted to table space, through a ValueSyncer. The other side receives
 * CueBallMove messages, converts them back to world space and glides the ball toward them at a
 * capped speed. While a replay runs, Update does neither.
 */
using UnityEngine;

public class BallPosLerper : MonoBehaviour
{
	Vector3 lastTransmittedPos;
	BallLink toBeUpdated;
	Vector3 smoothedPos;
	float ballRadius;

	TableArea table;

	public float smoothnessMaxDstInSec = 1f;

	void Awake()
	{
		toBeUpdated = GameObject.FindGameObjectWithTag("CueBall").GetComponentInParent<BallLink>();
		ballRadius = GameObject.FindGameObjectWithTag("CueBall").GetComponent<BallRadius>().GetRadius();

		table = IngameScene.fullTableArea;

		GameState gameState = IngameScene.gameState;
		gameState.OnReplayStarted += () => { replayUnderway = true; };
		gameState.OnReplayDone += () => { replayUnderway = false; };

		// isMine is read here, so it must be set before Awake, for example in the inspector; it
		// decides which network hooks are installed.
		if (isMine) {
			gameState.OnNetworkStarted += delegate (GameObject versionRoot) {
				syncer = new ValueSyncer<Vector3>(PoolMsgType.CueBallMove, versionRoot.GetComponent<IBufferedClient>());
			};
		}
				
		gameState.OnNetworkStarted += (GameObject versionRoot) => {
			IBufferedClient client = versionRoot.GetComponent<IBufferedClient>();
			// Handler registration waits until players are connected, and smoothing is switched
			// off at that same point.
			gameState.OnPlayersConnected += () => {
				if (!isMine) {
					client.RegisterHandler(PoolMsgType.CueBallMove, OnDeserialize);
				}
				active = false;
			};
		};

		gameState.OnCueBallMoved += () => {
			smoothedPos = toBeUpdated.physics.transform.position;
		};
	}

	void Start()
	{
		lastTransmittedPos = toBeUpdated.physics.transform.position;
		smoothedPos = lastTransmittedPos;
	}

	bool replayUnderway = false;
	bool active = false;

	public bool isMine = false;

	ValueSyncer<Vector3> syncer;

	/// <summary>
	/// Identical values are dropped, so the syncer only sees changes; the syncer's copy is
	/// converted in place to table space.
	/// </summary>
	public void BallPosChanged(Vector3 newValue) {
		if (newValue.Equals(lastTransmittedPos)) {
			return;
		}
		lastTransmittedPos = newValue;

		if (isMine) {
			syncer.latestValue = lastTransmittedPos;
			table.ToTableSpace(ref syncer.latestValue);
		}
	}

	void Update()
	{
		if (replayUnderway) return;

		if (syncer != null) {
			syncer.Update();
		}
		if (!active) return;

		// z snaps straight to the target, so only x and y are smoothed. At the default 1 unit per
		// second and 60 fps, the ball moves about 0.017 units per frame.
		smoothedPos.z = lastTransmittedPos.z;
		smoothedPos = Vector3.MoveTowards(smoothedPos, lastTransmittedPos, smoothnessMaxDstInSec * Time.deltaTime);

		bool isTargetReached = smoothedPos == lastTransmittedPos;

		// The step is applied only when the target is reached or when Util.BallExistsAtLocation
		// returns false for the new point. Otherwise smoothedPos still advances and is applied on
		// a later frame. Smoothing switches off on arrival.
		if (!Util.BallExistsAtLocation(smoothedPos, ballRadius, BallType.Type.Cue) || isTargetReached) {
			toBeUpdated.physics.transform.position = smoothedPos;
			toBeUpdated.UpdateGraphicsPos();

			active = !isTargetReached;
		}
	}

	void OnDeserialize(NetworkReaderMessage netMsg) {
		Vector3Message vMsg = netMsg.ReadMessage<Vector3Message>();
		lastTransmittedPos = vMsg.v3;
		table.ToWorld(ref lastTransmittedPos);
		active = true;
	}

	public void Deactivate()
	{
		active = false;
	}
}
