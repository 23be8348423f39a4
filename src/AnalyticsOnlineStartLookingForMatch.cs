/*
 * Logs a match-scene-started analytics event once, when this component starts.
 */
using UnityEngine;

public class AnalyticsOnlineStartLookingForMatch : MonoBehaviour
{
    void Start()
    {
        AnalyticsPool.Event(AnalyticsEvents.MatchSceneStarted);
    }
}
