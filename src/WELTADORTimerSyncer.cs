/*
 * Nudges the local turn timer towards the server's remaining time. SetTarget stores the server's
 * seconds left minus a two-second dead zone, along with the time they arrived. Each LateUpdate,
 * while the clock runs and the turn still matches, timeLeft moves towards the estimated current
 * server time by at most 30 seconds per second.
 */
using UnityEngine;
using System.Linq;

public class WELTADORTimerSyncer : MonoBehaviour {

    const float maxChangeInSecond = 30;
    TurnTimer timer;
    float serverSecondsLeftOfTurn;

    void Start() {
        timer = FindObjectOfType<TurnTimer>();
        turnRecordStorage = FindObjectOfType<TurnRecordStorage>();
    }

    float serverDataTimestamp = float.NaN;
    const float deadZoneSecs = 2;
    TurnRecordStorage turnRecordStorage;
    void LateUpdate() {
        if (float.IsNaN(serverDataTimestamp))
            return;
        if (!timer.IsClockRunning())
            return;
        short currentTurn = (short)turnRecordStorage.Count();
        // Skips the update once the local turn count has passed the server's last reported turn,
        // so older data does not adjust a newer turn.
        if (serverLastTurn < currentTurn)
            return;

        // Example: the server reported 20 s (18 after the dead zone) 1.5 s ago, giving an estimate
        // of 16.5. With timeLeft 17 and deltaTime 0.016, the step is at most 0.48, so timeLeft
        // becomes 16.52.
        var estimatedServerTime = serverSecondsLeftOfTurn - (Time.realtimeSinceStartup - serverDataTimestamp);
        timer.timeLeft = Mathf.MoveTowards(timer.timeLeft, 
            estimatedServerTime,
            maxChangeInSecond * Time.deltaTime);
    }

    short serverLastTurn;

    public void SetTarget(float secondsLeftOfTurn, short turn) {
        secondsLeftOfTurn -= deadZoneSecs;
        // Reports under 2 seconds are dropped, and the previous target stays in place.
        if (secondsLeftOfTurn < 0)
            return;
        serverLastTurn = turn;
        serverDataTimestamp = Time.realtimeSinceStartup;
        serverSecondsLeftOfTurn = secondsLeftOfTurn;
    }
}
