/*
 * Counts consecutive object balls pocketed by the same side and raises a streak event once the
 * count reaches 2. A turn change or a report of 0 resets it. For example, reports of 1, 1 and 2 on
 * one side give streaks of 1, 2 and 4, firing at 2 and 4.
 */
using UnityEngine;

public class PocketingStreak : MonoBehaviour
{
    MatchConnectorServer server;

	void Start ()
    {
        int streak = 0;
        bool myTurnLast = false;

        IngameScene.gameState.OnNetworkStarted += delegate(GameObject versionRoot)
        {
            server = versionRoot.GetComponent<MatchConnectorServer>();
        };

        IngameScene.gameState.OnGameStarted += delegate()
        {
            myTurnLast = server.active;
        };

        IngameScene.gameState.OnObjectBallPocketed += delegate(bool myTurn, int amount)
        {
            if (myTurnLast != myTurn || amount == 0)
            {
                streak = 0;
            }

            streak += amount;
            myTurnLast = myTurn;

            if(streak >= 2)
            {
                IngameScene.gameState.Streak(myTurn, streak);
            }
        };
    }
}
