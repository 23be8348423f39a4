/*
 * Reports a forfeit as an analytics event only when it comes at least limitSeconds of unscaled
 * time after the latest realtime start and not during a replay. Offline games remove this
 * component at start.
 */
using UnityEngine;

public class AnalyticsGameStuckForfeit : MonoBehaviour
{
    float limitSeconds = 60f;
    float lastRealtimestarted;
    bool replaying = false;

    void Start()
    {
        if (RuntimeConfiguration.Instance.isOffline)
        {
            Destroy(this);
            return;
        }
        var gameState = IngameScene.gameState;
        gameState.OnRealtimeStarted += delegate () {
            lastRealtimestarted = Time.unscaledTime;
            replaying = false;
        };
        gameState.OnReplayStarted += delegate () {
            replaying = true;
        };
    }

    public void Forfeited()
    {
        if (replaying)
            return;
        // Unscaled time ignores Time.timeScale: a start at 100 and a forfeit at 175 give 75, which
        // passes the 60 limit.
        float timePassed = Time.unscaledTime - lastRealtimestarted;
        if (timePassed < limitSeconds)
            return;
        Debug.Log("Game forfeited after waiting " + timePassed + " seconds (limit for analytics was " + limitSeconds + ")");
        AnalyticsPool.Event(AnalyticsEvents.MatchForfeitedAfterWaiting);
    }
}
