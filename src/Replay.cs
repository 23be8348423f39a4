/*
 * Plays back a stored turn by moving each ball's graphics between the recorded positions around
 * the current frame, rolling the ball as it moves, and applying pocketing and collision sounds at
 * their recorded frames. Update turns scaled real time into fixed-step frame increments, and
 * PlayFrame refreshes each ball's last/next records and draws the in-between position.
 * CountTotalFrames or FetchNext must set the frame limit before StartReplay resets playback state.
 * When the frames run out, the end is held until the movement recorder stops, then the game state
 * is notified. The TurnOutcome methods apply the current record's result to rules, cue ball and
 * game state.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;

public class Replay : MonoBehaviour {

	public GameObject speedUpAnimation;
	public int speededUpRate = 2; //speededUpRate = how many frames are processed per actual frame when left mouse button is down

	public bool isPlaying {get; private set;}
	[HideInInspector]
	public bool slowdownActive = false;

    /// <summary>
    /// Each drawn circle uses segments+1 vertices so the last point lands on the first and closes
    /// the ring.
    /// </summary>
    private int segments = 16;

	private GameState gameState;
	private short frameCounter;
	private BallLink[] balls;
	private RuleMachine ruleMachine;
	private int pocketedLayer;

	/// <summary>
	/// With slowdown on and the button up, ten Updates are skipped and then one plays, so playback
	/// advances on one Update in eleven.
	/// </summary>
	private const int skipFramesWhenPlaying = 10;
	private int framesToSkip;

	private LineRenderer[] line;
	private float radius;
	/// <summary>
	/// Per-ball interpolation fraction reached within the current record segment; it stops a ball
	/// from stepping backward and is reset to 0 whenever a new last record is taken.
	/// </summary>
	private float[] lastFramePartial;
	private float ballCircumference;
	/// <summary>
	/// Pocketing records are consumed in list order; this points at the first one not yet applied.
	/// </summary>
	private int notYetPocketedInd;
	private bool renderLastTurnRecords = false;
	private TurnRecordStorage storage;
	private int totalFramesInCurrent;
	private TableArea table;

	private MultiSourceAudioPlayer audioCollisionCushion;
	private MultiSourceAudioPlayer audioCollisionBall;
	private MultiSourceAudioPlayer audioPocket;
	private MultiSourceAudioPlayer audioCueBallStick;
	private int collisionIndexBall;
	private int collisionIndexCushion;

	/// <summary>
	/// Sound volumes map a 0..1 strength onto 0.2..1; e.g. strength 0.5 plays at 0.2 + 0.8 * 0.5 =
	/// 0.6.
	/// </summary>
	private static float minimumSoundVolume = 0.2f;

	/// <summary>
	/// Set when the last frame is reached; Update then freezes playback until the recorder stops
	/// and only then raises ReplayDone.
	/// </summary>
	private bool readyToEndReplay;

	public FullTurnRecord current { get; private set; }

	private MovementRecorder recorder;

	void Awake () {
		table = IngameScene.fullTableArea;
		isPlaying = false;
		this.gameState = IngameScene.gameState;
		this.ruleMachine = FindObjectOfType<RuleMachine>();
		this.storage = FindObjectOfType<TurnRecordStorage>();

		pocketedLayer = LayerMask.NameToLayer("Pocketed");
		currentIndex = 0;

		GameObject ballLinkingObject = FindObjectOfType<BallMovementListener>().gameObject;
		this.balls = ballLinkingObject.GetComponentsInChildren<BallLink>();
		// Both lists are filled with nulls so they can be indexed by ball position from the start.
		lastRecordedTransforms = new List<Record>(balls.Length);
		nextRecordedTransforms = new List<Record>(balls.Length);
		for (int i=0; i<balls.Length; i++) {
			lastRecordedTransforms.Add(null);
			nextRecordedTransforms.Add(null);
		}

        // Line renderers are indexed by recorded ballIdx in RenderLastTurn, so that index has to
        // stay below 16.
        line = new LineRenderer[16];
		for (int i = 0; i < line.Length; i++) {
            GameObject renderTarget = new GameObject();
            renderTarget.transform.parent = gameObject.transform;
            renderTarget.layer = gameObject.layer;
            line[i] = renderTarget.AddComponent<LineRenderer>();
			line[i].SetVertexCount(segments+1);
			line[i].sortingLayerName = "Foreground";
			line[i].sortingOrder = 9001;
            line[i].material = new UnityEngine.Material(UnityEngine.Shader.Find("Sprites/Default"));
        }

        lastFramePartial = new float[balls.Length];
		audioCollisionCushion = MultiSourceAudioPlayer.Create(transform, PoolSounds.Collision_Ball_Table, 3);
		audioCollisionBall = MultiSourceAudioPlayer.Create(transform, PoolSounds.Collision_Ball_Ball, 3);
		audioPocket = MultiSourceAudioPlayer.Create(transform, PoolSounds.Collision_Ball_pocket, 3);
		audioCueBallStick = MultiSourceAudioPlayer.Create(transform, PoolSounds.Collision_Cue_Ball, 1);

		this.recorder = GetComponent<MovementRecorder>();
	}

	public void StartReplay() {
		ResetLastAndNextRecordings();
		ResetLastFramePartials();
		isPlaying = true;
		frameCounter = 0;
		notYetPocketedInd = 0;
		collisionIndexBall = 0;
		collisionIndexCushion = 0;

		// Cue-hit volume rises from the minimum with hitStrength; strength 1 plays at full volume.
		float strengthDiff = (1f - minimumSoundVolume) * current.hitStrength;
		audioCueBallStick.Play (minimumSoundVolume + strengthDiff);
	}

	/// <summary>
	/// True while currentIndex is not yet the last stored record; with 3 records, index 1 gives
	/// true and index 2 gives false.
	/// </summary>
	public bool UnplayedReplaysExist() {
		return currentIndex < storage.Count() - 1;
	}

	void Start () {
		// Sorting by ball number puts the array in number order; recorded ballIdx values are then
		// used directly as indices into it.
		Array.Sort(balls, delegate(BallLink a, BallLink b) {
			return a.physics.GetComponent<BallType>().number - b.physics.GetComponent<BallType>().number;
		});
		// Ball 0's radius is used for every ball's rolling angle and for every drawn circle.
		radius = balls[0].physics.GetComponent<BallRadius>().GetRadius();
		ballCircumference = radius * 2f * Mathf.PI;

		foreach (var l in line) {
			l.SetWidth(radius*0.1f, radius*0.1f);
		}
		ClearAllLines();

		// Latest creates a first record if storage is still empty, so current is set from the
		// start.
		current = storage.Latest();
	}

	private void ResetLastFramePartials() {
		for (int i = 0; i < lastFramePartial.Length; i++) {
			lastFramePartial[i] = 0;
		}
	}

	void Update () {
        if (Input.GetKeyDown(KeyCode.R) && RuntimeConfiguration.debugKeysEnabled) {
			renderLastTurnRecords = !renderLastTurnRecords;
			if (renderLastTurnRecords == false) {
				ClearAllLines();
			}
		}

		if (renderLastTurnRecords) {
			RenderLastTurn();
		}

		// Returning here every frame keeps playback frozen while the recorder is still recording.
		if (readyToEndReplay) {
			if (recorder.recording == false) {
				readyToEndReplay = false;
				gameState.ReplayDone();
			}
			return;
		}

		if (isPlaying == false) {
			return;
		}

		if (slowdownActive && !Input.GetMouseButton(0)) {
			if (framesToSkip > 0) {
				--framesToSkip;
				return;
			} else {
				framesToSkip = skipFramesWhenPlaying;
			}
		}

		// Holding the left button scales accumulated time by speededUpRate, so with the default of
		// 2, two fixed frames pass per fixed interval of real time.
		int frameCount = 1;
		if (Input.GetMouseButton(0)) {
			frameCount = speededUpRate;
			if (speedUpAnimation)
				speedUpAnimation.SetActive(true);
		} else {
			if (speedUpAnimation)
				speedUpAnimation.SetActive(false);
		}

		timeStore += Time.deltaTime * frameCount;

		// Whole fixed steps become frame increments; e.g. fixedDeltaTime 0.02 and timeStore 0.05
		// advance two frames and leave 0.01. Reaching totalFramesInCurrent ends playback, hides
		// pocketed balls and skips drawing this frame.
		while (timeStore >= Time.fixedDeltaTime) {
			if (frameCounter >= totalFramesInCurrent) {
				isPlaying = false;
				if (speedUpAnimation)
					speedUpAnimation.SetActive(false);

				readyToEndReplay = true;

				timeStore = 0f;

				HidePocketedBalls();
				return;
			}
			frameCounter++;
			timeStore -= Time.fixedDeltaTime;
		}
		// The loop leaves timeStore below fixedDeltaTime, so the modulo keeps it unchanged; it is
		// the sub-frame offset used for interpolation.
		PlayFrame(timeStore % Time.fixedDeltaTime);
	}

	private void ClearAllLines() {
		for (int i = 0; i < line.Length; i++) {
			line[i].SetVertexCount(0);
		}
	}

	public int currentIndex { get; private set; }

	/// <summary>
	/// Only object balls are hidden; the cue ball at index 0 stays visible after being pocketed.
	/// </summary>
	private void HidePocketedBalls() {
		
		for (int i = 0; i < current.pocketed.Count; i++) {
			PocketingRecord pocketingRecord = current.pocketed[i];
			if (pocketingRecord.ballIdx == 0) {
				continue;
			}
			balls[pocketingRecord.ballIdx].Show(false);
		}
	}

	/// <summary>
	/// Debug view: each ball's recorded positions are drawn as circles chained into that ball's
	/// single line renderer.
	/// </summary>
	private void RenderLastTurn() {
		ClearAllLines();

		foreach (var ring in current.records) {
			int pointsCount = ring.records.Count * (segments+1);
			LineRenderer localLine=line[ring.ballIdx];
			localLine.SetVertexCount(pointsCount);
			Color col = GetColorForLine(ring.ballIdx);
			localLine.SetColors(col,col);

			int i = 0;
			foreach (var record in ring.records) {
				Vector2 localPos = record.pos;
				table.ToWorld(ref localPos);
                RenderCircleAt(localLine, localPos.x, localPos.y, i++);
			}
		}
	}

	/// <summary>
	/// Indices 9 to 15 reuse the colors of 1 to 7, and anything above 15 is grey.
	/// </summary>
	private Color GetColorForLine(byte ballIdx) {
		switch (ballIdx) {
		case 0:
			return Color.white;
		case 1:
			return Color.yellow;
		case 2:
			return Color.blue;
		case 3:
			return Color.red;
		case 4:
			return Color.magenta;
		case 5:
			return new Color(1f, 0.5f, 0f);
		case 6:
			return Color.green;
		case 7:
			return new Color(0.54296875f, 0.26953125f, 0.07421875f);
		case 8:
			return Color.black;
		case 9:
			return Color.yellow;
		case 10:
			return Color.blue;
		case 11:
			return Color.red;
		case 12:
			return Color.magenta;
		case 13:
			return new Color(1f, 0.5f, 0f);
		case 14:
			return Color.green;
		case 15:
			return new Color(0.54296875f, 0.26953125f, 0.07421875f);
		default:
			return Color.grey;
		}
	}
		

	/// <summary>
	/// Writes one circle into the block starting at circleIndex * (segments+1); with 16 segments,
	/// circle 2 fills vertices 34 to 50. Points start at 20 degrees and step 22.5 degrees, so the
	/// seventeenth point repeats the first.
	/// </summary>
	private void RenderCircleAt(LineRenderer l, float xCenter, float yCenter, int circleIndex) {
		const float z = 0f;
        float x, y;
		float degree = 20f;

        int offset = circleIndex * (segments+1);

        for (int i = 0; i < (segments+1); i++) {
            x = xCenter + (Mathf.Sin(Mathf.Deg2Rad * degree) * radius);
            y = yCenter + (Mathf.Cos(Mathf.Deg2Rad * degree) * radius);
            l.SetPosition(offset+i, new Vector3(x, y, z));
			degree += (360f / segments);
		}
	}

	private void PlayFrame(float delta) {
		//Get the currently relevant segments of the move paths of each ball

		UpdateTransformLists();

		// Fraction of the current fixed frame already elapsed, between 0 and just under 1.
		float frameProgress = delta / Time.fixedDeltaTime;
		for (int i = 0; i < balls.Length; i++) {
			Record last = lastRecordedTransforms[i];
			Record next = nextRecordedTransforms[i];
			if (last == null || next == null) {
				continue; //This ball wasn't used in this turn
			}
			//Interpolate between the states, as recorded movement paths are not exactly the same as the replayed one
			float inState = GetStateBetween(last, next, frameProgress);
			// Taking the max keeps the ball from moving back when the frame fraction wraps around
			// within the same segment.
			inState = Mathf.Max(inState, lastFramePartial[i]);
			lastFramePartial[i] = inState;

			if (inState < 0f || inState > 1f) {
				inState = Mathf.Clamp(inState, 0f, 1f);
			}
			Vector2 targetPos = Vector2.Lerp(last.pos, next.pos, inState);
			table.ToWorld(ref targetPos);

			// The roll is derived from how far the graphics moved since the previous frame, and it
			// is accumulated on the physics transform's rotation.
			Quaternion targetRot = UpdateRotation(targetPos-(Vector2)balls[i].graphics.transform.position, balls[i].physics.transform);
			balls[i].SetGraphicsTransform(targetPos, targetRot);

			// On the recorded first-hit frame, the first-hit ball flashes if it is not the current
			// player's object ball and colors were not decided this turn.
			if (current.firstHitFrame == frameCounter) {
				byte idx = current.firstHitIdx;
				BallType ball = balls[idx].physics.GetComponent<BallType>();
				if (!ruleMachine.IsPlayersObjectBall(ball, current.outcome.currentPlayerIndex) && 
					!current.outcome.ColorDecided) {
					Debug.Log("first hit was not an object ball: " + balls[idx]);
					// if hit was not an object ball, flash it to signal as such
					balls[idx].gloss.GetComponentInChildren<Animator>().SetTrigger("Flash");
				}
			}
		}
		List<PocketingRecord> pocketed = current.pocketed;
		// Every pocketing whose frame has been reached is applied here, so several can land in one
		// frame. Each moves the ball's graphics into the pocketed layer, and also its physics for
		// object balls, then plays the pocket sound.
		while (notYetPocketedInd < pocketed.Count && pocketed[notYetPocketedInd].frame <= frameCounter) {
			int ballInd = current.pocketed[notYetPocketedInd].ballIdx;
			balls [ballInd].SetLayerGraphics (pocketedLayer);
			if (ballInd != 0) {//cue ball is not in CueBall layer
				balls [ballInd].SetLayerPhysics (pocketedLayer);
			}
			gameState.BallPocketedGraphics(balls [ballInd]);
			this.audioPocket.Play (1f);
			notYetPocketedInd++;
		}
		PlayCollisionSounds(current.collisionsBalls, audioCollisionBall, ref collisionIndexBall, frameCounter);
		PlayCollisionSounds(current.collisionsCushions, audioCollisionCushion, ref collisionIndexCushion, frameCounter);
	}

	/// <summary>
	/// The index is advanced by ref, so each collision sounds once per replay, and all collisions
	/// reached since the last call play together.
	/// </summary>
	private static void PlayCollisionSounds(List<CollisionRecord> collisions, MultiSourceAudioPlayer audioPlayer,
	                                 ref int index, int frameCounter) {
		while (index < collisions.Count && collisions[index].frame <= frameCounter) {
			//linearly interpolate between 0.2f--1f depending on the impact strength.
			audioPlayer.Play(minimumSoundVolume+(1f-minimumSoundVolume)*collisions[index].volume);
			index++;
		}
	}

	/// <summary>
	/// Fraction of the way from last to next record; e.g. last at frame 10, next at 14,
	/// frameCounter 12 and half a frame elapsed give (2 + 0.5) / 4 = 0.625.
	/// </summary>
	private float GetStateBetween(Record last, Record next, float overTheFrame) {
		return ((frameCounter-last.frame) + overTheFrame)
			/(next.frame-last.frame);
	}

	private List<Record> lastRecordedTransforms;
	private List<Record> nextRecordedTransforms;
	private float timeStore;

	/// <summary>
	/// A ball's records are searched again only once its next record is behind frameCounter or
	/// missing. The last record is the final one at or before frameCounter, and the next is the
	/// first after it. A ball with no ring, or past its final record, gets a null next, and
	/// PlayFrame then skips it.
	/// </summary>
	private void UpdateTransformLists() {
		for (int i=0; i<lastRecordedTransforms.Count; i++) {
			if (nextRecordedTransforms[i] != null && nextRecordedTransforms[i].frame >= frameCounter) { //already found, no updates needed
				continue;
			}
			//Find in all recorded rings the one that is for a given ball
			var ballRing = current.records.FirstOrDefault(r=>r.ballIdx == i);
			if (ballRing == null) { //didn't find any matching ring --> given ball didn't move at all
				nextRecordedTransforms[i] = null;
				continue;
			}
			//From this ring find the last transform that belongs to the past
			//and the next transform that belongs to to the future
			Record last = ballRing.records.LastOrDefault(r=>r.frame <= frameCounter);
			if (last != null) { //in replays with replay stealing, it's possible for there not to be any relevant records
				lastRecordedTransforms[i] = last;
				lastFramePartial[i] = 0f;
			}
			nextRecordedTransforms[i] = ballRing.records.FirstOrDefault(r=>r.frame > frameCounter);
		}
	}

	private void ResetLastAndNextRecordings() {
		for (int i=0; i<lastRecordedTransforms.Count; i++) {
			lastRecordedTransforms[i] = null;
			nextRecordedTransforms[i] = null;
		}
	}

	/// <summary>
	/// Scratch vector reused for the rotation axis on every call.
	/// </summary>
	private Vector3 tmpVec3 = new Vector3();

	/// <summary>
	/// One full circumference of travel turns the ball 360 degrees around the in-plane axis (y,
	/// -x), which is perpendicular to the movement.
	/// </summary>
	private Quaternion UpdateRotation(Vector2 posDiff, Transform t) {

		float angle = posDiff.magnitude /ballCircumference * 360.0f;
		tmpVec3.Set(posDiff.y, -posDiff.x, 0);
		tmpVec3.Normalize();
		t.Rotate(tmpVec3, angle, Space.World);
		return t.rotation;
	}

	/// <summary>
	/// ElementAtOrDefault yields null past the end, so ReplayLoop checks UnplayedReplaysExist
	/// before calling this.
	/// </summary>
	public void FetchNext() {
		currentIndex++;
		this.current = storage.ElementAtOrDefault(currentIndex);
		Debug.Log("Replay.FetchNext() " + (currentIndex+1) + " / " + storage.Count());
		CountTotalFrames();
	}

	public void CountTotalFrames () {
		this.totalFramesInCurrent = current.GetLastFrame();
	}

	/// <summary>
	/// Announces a replay, then whether the replayed turn belonged to the given player index.
	/// </summary>
	public void TriggerReplayEvents(int myIndex) {
		gameState.ReplayStarted();
		if (current.outcome.currentPlayerIndex == myIndex) {
			gameState.MyReplayStarted();
		} else {
			gameState.OtherPlayersReplayStarted();
		}
	}

	/// <summary>
	/// Unlike the replay events, this uses nextPlayerIndex to decide whose live turn begins.
	/// </summary>
	public void TriggerRealtimeEvents(int myIndex) {
		gameState.RealtimeStarted();
		if (current.outcome.nextPlayerIndex == myIndex) {
			gameState.MyRealtimeStarted();
		} else {
			gameState.OtherPlayersRealtimeStarted();
		}
	}

	public void TurnOutcomeServer() {
		TurnOutcomeCommon();
	}

	/// <summary>
	/// Only the client path applies the recorded color decision to the rule machine before the
	/// shared handling.
	/// </summary>
	public void TurnOutcomeClient() {
		if (current.outcome.ColorDecided) {
			ruleMachine.DecideColors(current.outcome.ColorForCurrentPlayer, current.outcome.currentPlayerIndex);
		}
		TurnOutcomeCommon();
	}

	/// <summary>
	/// A finished game returns early, so the other flags in that outcome are ignored. Otherwise
	/// colors, break end, message and ball in hand are applied in that order. Ball in hand moves
	/// the cue ball's physics to the recorded table position converted to world space.
	/// </summary>
	private void TurnOutcomeCommon() {
		TurnOutcome outcome = current.outcome;
		Debug.Log("TurnOutcome "+(currentIndex+1)+" "+outcome.Timeout);
		if (outcome.GameEnded()) {
			gameState.GameEnded(outcome.ServerWon());
			return;
		}
		if (outcome.ColorDecided) {
			ruleMachine.ColorDecidedEvents(outcome.currentPlayerIndex);
		}
		if (outcome.BreakOver) {
			gameState.BreakOver();
		}
		if (!String.IsNullOrEmpty(outcome.Msg)) {
			ruleMachine.Message(outcome.Msg);
		}
		if (outcome.BallInHand) {
			Vector2 cueBallPos = outcome.nextCueBallPos;
			Debug.Log("Setting cue to " + cueBallPos);
			table.ToWorld(ref cueBallPos);
			ruleMachine.cueBallLink.physics.transform.position = cueBallPos;
			ruleMachine.MoveToTableLayer(ruleMachine.cueBallLink);


			gameState.CueBallMoved();
			gameState.BallInHand();
		}
	}

}
