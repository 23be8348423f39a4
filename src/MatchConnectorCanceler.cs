/*
 * Until the game starts, checks every frame whether the server has canceled the match; if it has,
 * it records an analytics event and restarts the ingame scene. The OnGameStarted handler disables
 * the component, which stops Update from running.
 */
using UnityEngine;
using IceEngine;

public class MatchConnectorCanceler : MonoBehaviour {
	void Start () {
        IngameScene.gameState.OnGameStarted += () => { enabled = false; };
	}
	
	void Update () {
        if (WELTADORServer.Instance.latestMatchStateFromServer != MatchState.CanceledBeforeStarting)
            return;
        AnalyticsPool.Event(AnalyticsEvents.MatchCanceledState);
        Debug.Log("Match was canceled, trying to get another match");
        ScreenManager.Instance.PopAllActivePopups();
        ScreenManager.Instance.PopScene();
        ScreenManager.Instance.PushScene("IngameScene", true, false);
    }
}
