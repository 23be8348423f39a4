using UnityEngine;

/// <summary>
/// Small marker showing where the cue will strike the ball.
/// </summary>
public class EnglishBallHitLocation : MonoBehaviour
{
    /// <summary>
    /// Local distance of the marker from its centre for a hit location of length 1.
    /// </summary>
    public float radius = 1f;

    void Awake()
    {
        // The spin is reset at the start of each realtime turn, so the marker returns to the centre.
        IngameScene.gameState.OnRealtimeStarted += () => SetHitLocation(Vector3.zero);
    }

    /// <summary>
    /// location lies within the unit circle; its z is ignored.
    /// </summary>
    public void SetHitLocation(Vector3 location)
    {
        Vector3 pos = location * radius;
        pos.z = transform.localPosition.z;
        transform.localPosition = pos;
    }
}
