using System.Linq;
using UnityEngine;

public static class Util
{
    /// <summary>
    /// Whether a ball still on the table overlaps a ball of the given radius placed at pos, that
    /// is lies closer than two radii; balls of type except are ignored.
    /// </summary>
    public static bool BallExistsAtLocation(Vector2 pos, float radius, BallType.Type? except = null)
    {
        foreach (BallLink ball in Object.FindObjectsOfType<BallLink>())
        {
            if (ball.IsPocketed())
            {
                continue;
            }
            if (except != null && ball.physics.GetComponent<BallType>().ballType == except.Value)
            {
                continue;
            }
            if (Vector2.Distance(pos, ball.physics.transform.position) < 2 * radius)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Like GetComponentsInChildren, but leaves out the components on parent itself.
    /// </summary>
    public static T[] GetComponentsOnlyFromChildren<T>(GameObject parent) where T : Component
    {
        return parent.GetComponentsInChildren<T>().Where(c => c.gameObject != parent).ToArray();
    }
}
