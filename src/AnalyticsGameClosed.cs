/*
 * Delays an application quit during an unfinished match so a closed-game analytics event gets sent
 * first. Start records when the match starts and ends; OnApplicationQuit cancels the quit and runs
 * DelayedQuit, which reports, waits endingTimeout seconds, then quits again.
 */
using UnityEngine;
using System.Collections;

public class AnalyticsGameClosed : MonoBehaviour
{
    bool gameEnded = false;
    bool gameStarted = false;
    bool allowQuitting = false;
    float endingTimeout = 0.5f;

    void Start()
    {
        IngameScene.gameState.OnGameStarted += delegate () { gameStarted = true; };
        IngameScene.gameState.OnGameEnded += delegate (VictoryState s) { gameEnded = true; };
    }

    void OnApplicationQuit()
    {
        if (!gameStarted)
            return;
        if (gameEnded)
            return;
        if (allowQuitting)
            return;

        Application.CancelQuit();
        StartCoroutine(DelayedQuit());
    }

    IEnumerator DelayedQuit()
    {
        yield return new WaitForEndOfFrame();
        AnalyticsPool.Event(AnalyticsEvents.MatchEndedGameClosed);
        yield return new WaitForSeconds(endingTimeout);
        // Lets this second quit pass through OnApplicationQuit.
        allowQuitting = true;
        Application.Quit();
    }
}
