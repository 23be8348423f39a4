/*
 * Restarts the in-game scene when the opponent has not connected within secondsBeforeRetry seconds
 * of unscaled time. It does this only for non-challenge matches and disables itself once the game
 * starts.
 */
using UnityEngine;

/// <summary>
/// Provides offline-like fallback logic if player is stuck waiting for the opponent. 
/// </summary>
public class MatchConnectorRetry : MonoBehaviour
{
    WELTADORServer serv;
    
    public float secondsBeforeRetry = 15.0f;
    
    /// <summary>
    /// NaN means waiting has not been observed yet; the value is set on the first frame the server
    /// reports OpponentConnecting and is never reset. For example, first seen at 100 s with the
    /// default 15 s, the scene restarts after 115 s.
    /// </summary>
    float waitingStarted = float.NaN;
    
	void Start()
    {
        if(RuntimeConfiguration.Instance.IsChallengeMatch()) {
            enabled = false;
            return;
        }
        
        serv = WELTADORServer.Instance;
        IngameScene.gameState.OnGameStarted += () => enabled = false;
    }
    
	void Update()
    {
        if(serv.latestMatchStateFromServer != MatchState.OpponentConnecting) {
            return;
        }
        
        if(float.IsNaN(waitingStarted)) {
            waitingStarted = Time.unscaledTime;
        }

        if(Time.unscaledTime - waitingStarted > secondsBeforeRetry) {
            AnalyticsPool.Event(AnalyticsEvents.MatchCouldntConnectWithinTimeout);
            
            Debug.Log("Waited over " + secondsBeforeRetry + " seconds, retrying");
            IceEngine.ScreenManager.Instance.PopAllActivePopups();
            IceEngine.ScreenManager.Instance.PopScene();
            IceEngine.ScreenManager.Instance.PushScene("IngameScene", true, false);
        }
    }
}
