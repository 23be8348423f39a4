using UnityEngine;

/// <summary>
/// Draws the aim assist line from the cue ball along the shot being aimed; the aim assist setting
/// picks its length.
/// </summary>
public class AimingLine : MonoBehaviour
{
    public enum Mode { None, Short, Long }

    public Mode mode = Mode.Long;
    public float shortLength = 1f;
    public float longLength = 4f;

    LineRenderer line;
    Aiming aiming;

    void Awake()
    {
        line = GetComponent<LineRenderer>();
        line.SetVertexCount(2);
        aiming = GetComponentInParent<Aiming>();
    }

    void Update()
    {
        line.enabled = mode != Mode.None && aiming.aimingShot;
        if (!line.enabled)
        {
            return;
        }
        Vector3 start = aiming.transform.position;
        Vector3 end = start + (Vector3)aiming.direction * (mode == Mode.Short ? shortLength : longLength);
        line.SetPosition(0, start);
        line.SetPosition(1, end);
    }
}
