/*
 * After a cue hit, this polls every child Rigidbody2D each frame until all of them fall below
 * movementLimit. It then zeroes their velocities, notifies the game state and stays disarmed until
 * the next hit.
 */
using UnityEngine;

public class BallMovementListener : MonoBehaviour
{
    public float movementLimit = 0f;

    GameState gameState;

    bool active;
    Rigidbody2D[] balls;

    void Awake()
    {
        gameState = IngameScene.gameState;
        gameState.OnCueBallHit += () =>
        {
            active = true;
        };

        balls = GetComponentsInChildren<Rigidbody2D>();
    }

    void Start()
    {
        active = false;
    }

    void Update()
    {
        if (!active) return;

        if (!BallsAreStillMoving())
        {
            StopAllBalls();

            gameState.BallsStoppedMoving();
            active = false;
        }
    }

    bool BallsAreStillMoving()
    {
        for (int i = 0; i < balls.Length; i++)
        {
            // The comparison is >=, so with the default limit of 0 every ball always counts as
            // moving.
            if (balls[i].velocity.magnitude >= movementLimit)
                return true;
        }
        return false;
    }

    void StopAllBalls()
    {
        for (int i = 0; i < balls.Length; i++)
        {
            balls[i].velocity = Vector3.zero;
        }
    }
}
