/*
 * Racks the child balls into a triangle at the foot spot. Start reshuffles which ball goes to each
 * position until no checked line of three shares one type. It then scales the unit-radius layout
 * by the ball radius, jitters it slightly and offsets it to the foot spot. Finally it moves the
 * balls and refreshes their graphics.
 */
using UnityEngine;
using System.Collections.Generic;

public class BallPlacementRandomizer : MonoBehaviour
{
    float ballRadius;
    public Transform footSpot;
    /// <summary>
    /// Unit-radius coordinates with the apex at index 0. Row k holds k+1 slots at x = k·√3 with y
    /// two apart, so neighbouring centres are two radii apart; for example, index 0 to index 1 is
    /// √(3+1) = 2.
    /// </summary>
    Vector2[] positions =
    {
        new Vector2(0, 0),
        new Vector2(Mathf.Sqrt(3), -1),
        new Vector2(Mathf.Sqrt(3), 1),
        new Vector2(2 * Mathf.Sqrt(3), -2),
        new Vector2(2 * Mathf.Sqrt(3), 0),
        new Vector2(2 * Mathf.Sqrt(3), 2),
        new Vector2(3 * Mathf.Sqrt(3), -3),
        new Vector2(3 * Mathf.Sqrt(3), -1),
        new Vector2(3 * Mathf.Sqrt(3), 1),
        new Vector2(3 * Mathf.Sqrt(3), 3),
        new Vector2(4 * Mathf.Sqrt(3), -4),
        new Vector2(4 * Mathf.Sqrt(3), -2),
        new Vector2(4 * Mathf.Sqrt(3), 0),
        new Vector2(4 * Mathf.Sqrt(3), 2),
        new Vector2(4 * Mathf.Sqrt(3), 4)
    };
    /// <summary>
    /// Ball assigned to each entry of positions. RandomizeBallPositions fills it, and
    /// PlacementIsLegal and DoActualPlacement read it.
    /// </summary>
    BallType[] ballTypesAtPositions;

    int footPositionInd = 0;
    /// <summary>
    /// 10 and 14 are the two ends of the last row, and 4 is the middle of the third row.
    /// </summary>
    int solidCornerInd = 14;
    int stripedCornerInd = 10;
    int eightBallInd = 4;

    // Rows of three to check
    int[][] rowCheckIndices = new int[][]
        {
            new int[]{ 6, 7, 8 }, // Top
            new int[]{ 7, 8, 9 }, // Top
            new int[]{ 10, 11, 12 }, // Bottom
            new int[]{ 11, 12, 13 }, // Bottom
            new int[]{ 12, 13, 14 }, // Bottom
            new int[]{ 0, 1, 3 }, // Left-Bottom
            new int[]{ 1, 3, 6 }, // Left-Bottom
            new int[]{ 3, 6, 10 }, // Left-Bottom
            new int[]{ 0, 2, 5 }, // Right-Top
            new int[]{ 2, 5, 9 }, // Right-Top
            new int[]{ 5, 9, 14 }, // Right-Top
            new int[]{ 3, 7, 12 }, // Left-Top
            new int[]{ 5, 8, 12 } // Right-Bottom
        };

    void Start()
    {
        ballRadius = FindObjectOfType<BallRadius>().GetRadius();

        ballTypesAtPositions = new BallType[positions.Length];

        // Each pass reshuffles from scratch, and only an assignment accepted by PlacementIsLegal
        // ends the loop.
        do
        {
            RandomizeBallPositions();
        } while (!PlacementIsLegal());

        for (int i = 0; i < positions.Length; i++)
        {
            positions[i] *= ballRadius;
            // Jitter of up to 5% of the radius on each axis, added after scaling so it is in world
            // units.
            positions[i].x += Random.Range(-ballRadius * 0.05f, ballRadius * 0.05f);
            positions[i].y += Random.Range(-ballRadius * 0.05f, ballRadius * 0.05f);
            positions[i] += (Vector2)footSpot.position;
        }

        DoActualPlacement();
        UpdateGraphicsPositions();
    }

    void DoActualPlacement()
    {
        for (int i = 0; i < positions.Length; i++)
        {
            ballTypesAtPositions[i].transform.position = positions[i];
        }
    }

    void RandomizeBallPositions()
    {
        List<BallType> balls = new List<BallType>(GetComponentsInChildren<BallType>());
        if (balls.Count != positions.Length)
        {
            Debug.LogWarning("Not enough balls on the field, found " +
                balls.Count + " but expected " + positions.Length);
            return;
        }

        // Ascending by number, which the fixed picks rely on. Index 0 is removed first, so the
        // later index 6 is the eighth-lowest ball of this sort.
        balls.Sort((x, y) =>
        {
            return x.number - y.number;
        });

        // Lowest number always at the foot position
        PlaceBall(balls, 0, footPositionInd);

        // 8-ball always at 4
        PlaceBall(balls, 6, eightBallInd);

        // Corners, must be striped or solid
        PlaceBall(balls, GetRandomOfType(balls, BallType.Type.Solid), solidCornerInd);
        PlaceBall(balls, GetRandomOfType(balls, BallType.Type.Striped), stripedCornerInd);

        // Place rest of the balls randomly at the rest of the positions
        for (int i = 0; i < positions.Length; i++)
        {
            if (i == footPositionInd || i == solidCornerInd || 
                i == stripedCornerInd || i == eightBallInd) continue;
            // Each remaining slot takes a random ball from what is left. Removing each ball as it
            // is placed uses every ball exactly once.
            PlaceBall(balls, Random.Range(0, balls.Count), i);
        }
    }

    void PlaceBall(List<BallType> balls, int ballIndex, int positionIndex)
    {
        ballTypesAtPositions[positionIndex] = balls[ballIndex];
        // Removal shifts later entries down, so ballIndex must refer to the list as it is at the
        // moment of the call.
        balls.RemoveAt(ballIndex);
    }

    void UpdateGraphicsPositions()
    {
        BallLink[] ballLinks = GetComponentsInChildren<BallLink>();
        for (int i = 0; i < ballLinks.Length; i++)
        {
            ballLinks[i].UpdateGraphicsPos();
        }
    }

    int GetRandomOfType(List<BallType> balls, BallType.Type cornerType)
    {
        int ind = -1;
        do
        {
            // Draws random indices until one matches cornerType, so the list must still hold a
            // ball of that type.
            ind = Random.Range(0, balls.Count);
        } while (balls[ind].ballType != cornerType);

        return ind;
    }


    bool PlacementIsLegal()
    {
        // No three of the same type in a row
        for (int i = 0; i < rowCheckIndices.Length; i++)
        {
            int[] row = rowCheckIndices[i];
            // Each later ball is compared with the first of the line, so a line fails only when
            // all three share the first ball's type.
            BallType.Type type = ballTypesAtPositions[row[0]].ballType;
            int countInARow = 1;
            for (int j = 1; j < row.Length; j++)
            {
                if (ballTypesAtPositions[row[j]].ballType == type)
                    countInARow++;

                if (countInARow > 2)
                    return false;
            }
        }

        return true;
    }

    string PositionsToString()
    {
        string s = string.Empty;
        for (int i = 0; i < ballTypesAtPositions.Length; i++)
        {
            s += ballTypesAtPositions[i].number + " (" +
                ballTypesAtPositions[i].ballType + ") ";
        }
        return s;
    }
}
