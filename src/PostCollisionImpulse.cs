/*
 * After the velocity listener flags a collision, this adds partialVelocityForward times the
 * pre-collision velocity to the ball, once. It then clears the factor, and every hit request also
 * resets the factor to zero.
 */
using UnityEngine;

public class PostCollisionImpulse : MonoBehaviour
{
    Rigidbody2D r2;
    [HideInInspector]
    public float partialVelocityForward;
    Vector2 velBeforeLastCollision;

    BallVelocityChangerListener velocityListener;

    void Start()
    {
        GameState gameState = IngameScene.gameState;
        gameState.OnHitRequested += (Vector2 v) => 
        {
            partialVelocityForward = 0;
        };

        r2 = GetComponent<Rigidbody2D>();
        velocityListener = GetComponent<BallVelocityChangerListener>();
    }

    public void ApplyImpulse()
    {
        if (partialVelocityForward == 0) return;

        if (!velocityListener.collisionDetected)
        {
            // Tracks the latest velocity while no collision is flagged, so the boost uses the
            // velocity from before the impact.
            velBeforeLastCollision = r2.velocity;
            return;
        }

        r2.velocity += partialVelocityForward * velBeforeLastCollision;
        partialVelocityForward = 0;
        velBeforeLastCollision = r2.velocity;
    }
}
