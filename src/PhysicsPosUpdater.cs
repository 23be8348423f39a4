/*
 * After a replay finishes, copies each ball's graphics position and rotation onto its physics
 * transform, so simulation carries on from where the balls were drawn. The handler is attached
 * only once the network starts, and only if the client is at least V3 or is not the host.
 * Otherwise physics transforms are left alone after replays.
 */
using UnityEngine;

public class PhysicsPosUpdater : MonoBehaviour
{
    BallLink[] balls;

    GameState gameState;

    void Awake()
    {
        // Takes the first BallMovementListener found in the scene. The balls are its child
        // BallLink components.
        var ballsListener = FindObjectOfType<BallMovementListener>().gameObject;

        balls = ballsListener.GetComponentsInChildren<BallLink>();

        gameState = IngameScene.gameState;

        gameState.OnNetworkStarted += delegate(GameObject versionRoot)
        {
            IGameClient gameClient = versionRoot.GetComponent<IGameClient>();          

            if (gameClient.AtLeastV3())
            {
                gameState.OnReplayDone += delegate ()
                {
                    for (int i = 0; i < balls.Length; i++)
                    {
                        balls[i].physics.transform.position = balls[i].graphics.transform.position;
                        balls[i].physics.transform.rotation = balls[i].graphics.transform.rotation;
                    }
                };
            }
            else if(!gameClient.isHost)
            {

                gameState.OnReplayDone += delegate()
                {
                    for (int i = 0; i < balls.Length; i++)
                    {
                        balls[i].physics.transform.position = balls[i].graphics.transform.position;
                        balls[i].physics.transform.rotation = balls[i].graphics.transform.rotation;
                    }
                };
            }
        };
    }
}
