using UnityEngine;

/// <summary>
/// Mirrors its object horizontally while enabled, so the middle point sits on the other side.
/// </summary>
public class MiddlePointFlipper : MonoBehaviour
{
    void OnEnable()
    {
        Flip();
    }

    void OnDisable()
    {
        Flip();
    }

    void Flip()
    {
        Vector3 scale = transform.localScale;
        scale.x = -scale.x;
        transform.localScale = scale;
    }
}
