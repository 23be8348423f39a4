/*
 * Logs a match-started analytics event each time the game state reports a start.
 */
using UnityEngine;
public class AnalyticsOnlineGameStarted : MonoBehaviour
{
    void Start()
    {
        IngameScene.gameState.OnGameStarted += delegate ()
        {
            AnalyticsPool.Event(AnalyticsEvents.MatchStarted);
        };
    }
}
