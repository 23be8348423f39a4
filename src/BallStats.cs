/*
 * Keeps a per-type count of the unpocketed balls under this object. The counts are recomputed only
 * when UpdateBallStats is called, and Count returns the last computed value.
 */
using UnityEngine;
using System.Linq;

public class BallStats : MonoBehaviour {

    int typesLength;
    int[] amounts;

    void Awake()
    {
        typesLength = System.Enum.GetValues(typeof(BallType.Type)).Length;
        amounts = new int[typesLength];
    }

    public int Count(BallType.Type type)
    {
        return amounts[(int)type];
    }

    public void UpdateBallStats()
    {
        BallType[] ballTypes = GetComponentsInChildren<BallType>();

        for (int i = 0; i < typesLength; i++)
        {
            // Relies on BallType.Type values running from 0 to typesLength-1, matching the array
            // slots.
            BallType.Type current = (BallType.Type)i;
            amounts[i] = ballTypes.Count( b => {
                return b.ballType == current && !b.transform.parent.GetComponent<BallLink>().IsPocketed();
            });
        }
    }
}
