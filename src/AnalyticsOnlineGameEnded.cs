/*
 * When the game ends, logs a match-ended event, plus an eight-ball event when the latest turn
 * record shows the eight ball pocketed.
 */
using UnityEngine;
public class AnalyticsOnlineGameEnded : MonoBehaviour
{
    void Start()
    {
        var storage = FindObjectOfType<TurnRecordStorage>();
        IngameScene.gameState.OnGameEnded += delegate (VictoryState v)
        {
            AnalyticsPool.Event(AnalyticsEvents.MatchEnded);
            var lastTurn = storage.Latest();
            if (lastTurn.PocketedCount(BallType.Type.Eight) > 0)
            {
                AnalyticsPool.Event(AnalyticsEvents.MatchEndedEightballPocketed);
            }
        };
    }
}
