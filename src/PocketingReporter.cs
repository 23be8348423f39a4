/*
 * After each online replay, counts how many of the current player's own-colour balls were pocketed
 * and reports that number along with whether it was this device's turn. Colour assignments are
 * remembered once decided, and until then the count is zero. Offline matches report nothing.
 */
using UnityEngine;

public class PocketingReporter : MonoBehaviour
{
    bool typeDefined = false;

    BallType.Type[] ballTypes = new BallType.Type[2];

    FullTurnRecord current;

    GameState gameState;

    void Start()
    {
        gameState = IngameScene.gameState;
        gameState.OnNetworkStarted += Init;
    }

    void Init(GameObject versionRoot)
    {
        IGameClient client = versionRoot.GetComponent<IGameClient>();
        MatchConnectorServer server = versionRoot.GetComponent<MatchConnectorServer>();
        Replay replay = FindObjectOfType<Replay>();

        gameState.OnReplayStarted += delegate()
        {
            current = replay.current;
        };

        gameState.OnReplayDone += delegate ()
        {
            if (client.offline)
                return;

            // The device whose server is active is player 0, the other device player 1.
            byte myIndex = (byte)(server.active ? 0 : 1);

            if (current.outcome.ColorDecided)
            {
                ballTypes[0] = current.outcome.GetColor(0);
                ballTypes[1] = current.outcome.GetColor(1);
                typeDefined = true;
            }

            bool myTurn = current.outcome.currentPlayerIndex == myIndex;
            int amount;
            if (!typeDefined)
            {
                amount = 0;
            }
            else
            {
                amount = current.PocketedCount(ballTypes[current.outcome.currentPlayerIndex]);
                if (current.outcome.GameEnded() && current.outcome.winningPlayerIndex == current.outcome.currentPlayerIndex)
                {
                    // The eight ball adds to the count only when the player who shot also won. For
                    // example, 2 own balls plus the eight on a winning shot reports 3.
                    amount += current.PocketedCount(BallType.Type.Eight);
                }
            }

            gameState.ObjectBallsPocketed(myTurn, amount);
        };
    }
}
