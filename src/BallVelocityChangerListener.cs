/*
 * Detects when this ball's velocity differs from a stored baseline and reports the difference to
 * the game state. The baseline is set on each cue hit and by StoreVelocity, and CheckForCollisions
 * measures against the latest one.
 */
using UnityEngine;

public class BallVelocityChangerListener : MonoBehaviour
{
    [HideInInspector]
    public bool collisionDetected = false;

    Vector2 collisionDeltaVelocity;

    GameState gameState;
    BallLink ballLink;

    Vector2 vBeforeCollisions;
    Rigidbody2D rigid2d;

    void Awake()
    {
        gameState = IngameScene.gameState;
        ballLink = GetComponentInParent<BallLink>();
        rigid2d = GetComponent<Rigidbody2D>();

        gameState.OnCueBallHit += () =>
        {
            vBeforeCollisions = rigid2d.velocity;
        };
    }

    public void CheckForCollisions()
    {
        if (vBeforeCollisions.x != rigid2d.velocity.x ||
           vBeforeCollisions.y != rigid2d.velocity.y)
        {

            // This class sets the flag but never clears it. Spin and PostCollisionImpulse read it.
            collisionDetected = true;
            collisionDeltaVelocity = rigid2d.velocity - vBeforeCollisions;
            gameState.BallHit(ballLink, collisionDeltaVelocity);
        }
    }

    public void StoreVelocity()
    {
        vBeforeCollisions = rigid2d.velocity;
    }
}
