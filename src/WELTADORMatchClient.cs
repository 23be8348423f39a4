/*
 * Exchanges match messages with the game server through polled requests instead of a socket. Send
 * frames each message as its type followed by its body, and turn recordings go through a separate
 * call whose reply accepts or rejects the replay. PollMessages fetches updates about once a
 * second, queues the decoded packets, and feeds the connection problem reporter and the timer
 * syncer. CheckMessages later hands the queued packets to a caller in arrival order.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

public class WELTADORMatchClient : MonoBehaviour{
	NetworkStats stats;
	NetworkReader reader;
	List<byte[]> arrived = new List<byte[]>(10);
	WELTADORServer serv;

	GameState gameState;
	/// <summary>
	/// Toggled with L when debug keys are enabled; it adds a random delay between minLag and maxLag
	/// seconds, 1 to 15 by default, before sends and after each poll.
	/// </summary>
	bool simulateLag = false;
	TurnRecordStorage turnRecordStorage;

	NetworkWriter writer = new NetworkWriter();

	WELTADORTimerSyncer timerSyncer;
	WELTADORConnectionProblemReporter problemReporter;

	float minLag = 1f;
	float maxLag = 15f;

	void Awake() {
		serv = WELTADORServer.Instance;
		stats = GetComponent<NetworkStats>();

		gameState = IngameScene.gameState;
		timerSyncer = GetComponent<WELTADORTimerSyncer>();
		problemReporter = GetComponent<WELTADORConnectionProblemReporter>();
		turnRecordStorage = FindObjectOfType<TurnRecordStorage>();
	}

	void Start() {
		StartCoroutine(PollMessages());
		gameState.OnTimeOutVisual += OnTimeOutVisual;
	}

	public void Send(MessageTyped msg) {
		// A copy, as a lagged send outlives the next message written into the shared writer.
		byte[] arr = WrapWithWriter(msg).ToArray();
		if (msg.messageType == PoolMsgType.TurnRecording) {  // replay data
			ByteMessage bMsg = (ByteMessage)msg;
			StartCoroutine(SendTurn(arr, arr.Length, bMsg.RelatedRecord));
		} else {
			StartCoroutine(SendRegular(arr, arr.Length));
		}
	}

	IEnumerator SendRegular(byte[] arr, int length) {
		if (simulateLag) {
			float lag = Random.Range(minLag, maxLag);
			Debug.Log("Sending regular with lag " + lag);
			yield return new WaitForSeconds(lag);
		}
		Coroutine<StateDTO> routine = this.StartCoroutine<StateDTO>(serv.MatchSend(arr, length));
		yield return routine.coroutine;
	}

	IEnumerator SendTurn(byte[] arr, int length, FullTurnRecord relatedRecord) {
		// The latest stored record is the turn just played, so four records give turn index 3.
		short currentTurn = (short)(turnRecordStorage.Count() - 1);
		bool myTurnNext = relatedRecord.outcome.IsMyTurnNext();
		float fullReplayLengthSeconds = relatedRecord.EstimatedMaxReplayTime;

		if (simulateLag) {
			float lag = Random.Range(minLag, maxLag);
			Debug.Log("Sending turn with lag " + lag);
			yield return new WaitForSeconds(lag);
		}
		Coroutine<StateDTO> routine = this.StartCoroutine<StateDTO>(serv.MatchSendTurn(arr, length, currentTurn, myTurnNext, fullReplayLengthSeconds));
		yield return routine.coroutine;

		if (this == null) yield break;

		if (routine.returnVal == null) {
			Debug.LogError("MatchSendTurn returned null");
			yield break;
		}

		TurnSignaling signal = (TurnSignaling)routine.returnVal.state;
		Debug.Log("Reply from MatchSendTurn: " + signal);
		if (signal == TurnSignaling.ReplayAccepted) {
			gameState.ReplayAccepted();
			AnalyticsPool.Event(AnalyticsEvents.MatchReplayAccepted);
		} else if (signal == TurnSignaling.ReplayRejected) {
			relatedRecord.outcome.Timeout = true;
			AnalyticsPool.Event(AnalyticsEvents.MatchReplayRejected);
			currentTurn--;
		} else {
			Debug.LogWarning("Reply from MatchSendTurn: " + signal);
		}
	}

	NetworkWriter WrapWithWriter(MessageTyped msg) {
		// Rewinding the shared writer reuses its buffer, so its contents are valid only until the
		// next call; the type written first is what CheckMessages reads back with ReadInt16.
		writer.SeekZero();
		writer.Write(msg.messageType);
		msg.Serialize(writer);
		return writer;
	}
		

	public bool CheckMessages(System.Action<short, NetworkReaderMessage> notifyFunc) {
		bool returnVal = false;
		// Drains the queue oldest first and returns true only if at least one packet was handed to
		// notifyFunc.
		while (arrived.Count > 0) {
			returnVal = true;
			byte[] data = arrived.First();
			arrived.RemoveAt(0);

			reader = new NetworkReader(data);
			short msgType = reader.ReadInt16();
			stats.AddToStats(msgType, 42, data.Length, false);
			NetworkReaderMessage message = new NetworkReaderMessage(reader);

			notifyFunc(msgType, message);
		}
		return returnVal;
	}

	IEnumerator PollMessages() {
		while (true) {
			Coroutine<MatchDataResponseDTO> routine = this.StartCoroutine<MatchDataResponseDTO>(serv.MatchGetUpdate());
			// The attempt is marked after the request starts and cleared only when a reply
			// arrives, so a run of failed polls keeps the reporter's timer running.
			problemReporter.AttemptStarted();
			yield return routine.coroutine;
			if (this == null) yield break;
			MatchDataResponseDTO dto = routine.returnVal;
			// A null reply is retried after one second without calling PacketArrived.
			if (dto == null) {
				Debug.LogError("MatchGetUpdate returned null");
				yield return new WaitForSeconds(1f);
				continue;
			}
			int i = 0;
			foreach (var data in dto.datas) {
				byte[] arr = System.Convert.FromBase64String(data);
				arrived.Add(arr);
				i++;
			}

			problemReporter.PacketArrived();

			timerSyncer.SetTarget(dto.secondsLeftOfTurn, dto.currentTurn);
			if (simulateLag) {
				float lag = Random.Range(minLag, maxLag);
				yield return new WaitForSeconds(lag);
			}
			yield return new WaitForSeconds(1f);
			if (this == null) yield break;
		}
	}

	void Update() {
		if (RuntimeConfiguration.debugKeysEnabled && Input.GetKeyDown(KeyCode.L)) {
			simulateLag = !simulateLag;
			Debug.Log("Simulate lag: " + simulateLag);
		}
	}

	void OnTimeOutVisual() {
		// The timeout is reported only when every stored record is accepted and the latest outcome
		// gives this side the next turn. It names turn Count, one past the index SendTurn uses, so
		// 5 records report turn 5.
		if (turnRecordStorage.UnacceptedRecordsExist()) {
			Debug.Log("Unaccepted records exist");
			for (int i = 0; i < turnRecordStorage.Count(); i++) {
				Debug.Log(turnRecordStorage.ElementAtOrDefault(i).ServerAccepted);
			}
			return;
		}
		if (!turnRecordStorage.Latest().outcome.IsMyTurnNext()) {
			Debug.Log("not my turn");
			return;
		}
		short turn = (short)turnRecordStorage.Count();
		StartCoroutine(WELTADORServer.Instance.MatchTimeout(turn)); 
	}
}
