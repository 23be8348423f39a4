/*
 * Shows a connection-problem popup once a server poll has been pending for 15 seconds, counts the
 * waiting seconds in its text, and lets the player end the match from it. AttemptStarted starts
 * the wait, PacketArrived clears it and closes the popup, and Update checks the elapsed real time
 * each frame.
 */
using System.Collections;
using UnityEngine;
using IceEngine;

public class WELTADORConnectionProblemReporter : MonoBehaviour {

	/// <summary>
	/// NaN means no attempt is pending; AttemptStarted keeps the first start time until
	/// PacketArrived resets it, so a start at 100 s shows the popup at 115 s.
	/// </summary>
	float lastAttemptStarted = float.NaN;

	const float delayUntilPopup = 15f;

	PopupScreen popup;
	MatchConnectorServer server;
	bool matchCanceled;
	long matchId;
	/// <summary>
	/// Static, so the analytics event fires once per match id even across new instances.
	/// </summary>
	static long? lastPopupMatchId = null;

	void Start() {
		server = GetComponent<MatchConnectorServer>();
		IngameScene.gameState.OnNetworkStarted += versionRoot => {
			IGameClient client = versionRoot.GetComponent<IGameClient>();
			matchId = client.startInfo.MatchId;
		};
	}

	void Update() {
		if (float.IsNaN(lastAttemptStarted)) {
			return;
		}
		if (matchCanceled) {
			return;
		}
		if (popup != null) {
			UpdateContent();
			return;
		}
		if (GetWaitingTime() < delayUntilPopup) {
			return;
		}
		popup = ScreenManager.Instance.PushPopup("PopupWELTADORConnectionProblem", string.Empty, string.Empty, string.Empty);
		if (lastPopupMatchId == null || matchId != lastPopupMatchId.Value) {
			lastPopupMatchId = matchId;
			AnalyticsPool.Event(AnalyticsEvents.MatchConnectionProblemShownAtLeastOnce);
		}
		UpdateContent();
		popup.OnClose += (bool ok) => {
			StartCoroutine(Popup_OnClose(ok));
		};
	}

	void UpdateContent() {
		int waitingTime = (int)GetWaitingTime();
		popup.content.text = Translate.Format("#WELTADOR_DC_CONTENT", waitingTime);
	}

	float GetWaitingTime() {
		return Time.realtimeSinceStartup - lastAttemptStarted;
	}

	IEnumerator Popup_OnClose(bool ok) {
		yield return new WaitForEndOfFrame();
		popup = null;

		if (ok) {
			matchCanceled = true;
			// Confirming ends the match, with the winner taken from whether the local
			// MatchConnectorServer is active.
			VictoryState v = server.active ? VictoryState.ServerWon : VictoryState.ClientWon;
			IngameScene.gameState.GameEnded(v);
			AnalyticsPool.Event(AnalyticsEvents.MatchForfeitedAfterConnectionProblem, "waitingTime", GetWaitingTime());
		}
	}

	public void PacketArrived() {
		lastAttemptStarted = float.NaN;
		if (popup != null) {
			popup.ClosePopup(false);
		}
	}

	public void AttemptStarted() {
		if (float.IsNaN(lastAttemptStarted)) {
			lastAttemptStarted = Time.realtimeSinceStartup;
		}
	}
}
