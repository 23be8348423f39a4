/*
 * Tags a ball with its type and number; GetOppositeType maps solid and striped to each other.
 */
using UnityEngine;

public class BallType : MonoBehaviour
{
    public enum Type { Solid, Striped, Cue, Eight }

    public Type ballType;
    [Range(0, 15)]
    public int number;

    public static Type GetOppositeType(Type forThisType)
    {
        switch (forThisType)
        {
            case Type.Solid:
                return Type.Striped;
            case Type.Striped:
                return Type.Solid;
            // Cue and Eight have no opposite, so this logs an error and returns Cue.
            default:
                Debug.LogError("Was asked to get opposite type of " + forThisType);
                return Type.Cue;
        }
    }
}
