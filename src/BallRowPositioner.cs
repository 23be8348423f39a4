/*
 * Shows pocketed balls as a sorted row. Each pocketing event hides the matching ball under this
 * object and re-lines the balls under the ball container onto the slots, in ascending number
 * order. Events that arrive before SetBallContainer is called are queued in pocketed and replayed
 * once it is.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class BallRowPositioner : MonoBehaviour
{
    public GameObject positionContainer;
    GameObject ballContainer;
    Transform[] positions;

    GameState gameState;

    List<BallType> pocketed;

    void Awake()
    {
        // Slot transforms; slot i receives the i-th lowest-numbered ball.
        positions = Util.GetComponentsOnlyFromChildren<Transform>(positionContainer);
        gameState = IngameScene.gameState;

        pocketed = new List<BallType>();

        gameState.OnBallPocketedGraphics += OnBallPocketed;
    }

    public void OnBallPocketed(BallLink ball)
    {
        BallType ballType = ball.physics.GetComponent<BallType>();
        if (ballContainer == null)
        {
            // Ball container not set yet, remember for later
            pocketed.Add(ballType);
            return;
        }

        RemoveBall(ballType);
        SortBalls();
    }

    void RemoveBall(BallType type)
    {
        // Matches by number rather than by object, and searches this object's children rather than
        // ballContainer.
        BallType[] balls = GetComponentsInChildren<BallType>();
        for (int i = 0; i < balls.Length; i++)
        {
            if (balls[i].number == type.number)
            {
                balls[i].gameObject.SetActive(false);
            }
        }
    }

    public void SetBallContainer(GameObject newContainer)
    {
        ballContainer = newContainer;
        foreach (BallType ball in pocketed)
        {
            RemoveBall(ball);
        }
        SortBalls();
    }

    public void SortBalls()
    {
        if (ballContainer == null) return;

        BallType[] balls = ballContainer.GetComponentsInChildren<BallType>();
        Array.Sort(balls, (a, b) =>
        {
            return a.number - b.number;
        });

        if (balls.Length > positions.Length)
        {
            Debug.LogError("More balls than places to put them");
        }

        for (int i = 0; i < balls.Length; i++)
        {
            balls[i].transform.position = positions[i].position;
        }
    }
}
