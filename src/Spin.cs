/*
 * After a detected collision, this bends the ball's velocity by angleEffectOnNextHit degrees while
 * keeping its speed. It then reverses and scales the angle for the next collision. With no flagged
 * collision or a zero angle, it only records the velocity. Debug lines show the velocity before
 * the last collision in red, before this rotation in blue and after it in green.
 */
using UnityEngine;

public class Spin : MonoBehaviour
{
    Rigidbody2D r2;

    public float lineLength = 1f;
    public float debugRenderTime = 0.01f;
    [HideInInspector]
    public float angleEffectOnNextHit;
    [HideInInspector]
    public float angleEffectAtStartOfThisFrame;
    public AnimationCurve velocityToSpinTransferMultiplier;
    Vector2 velBeforeLastCollision;
    public float spinMultiplierAfterCollision = 0.5f;

    BallVelocityChangerListener velocityListener;

    void Start()
    {
        r2 = GetComponent<Rigidbody2D>();
        velocityListener = GetComponent<BallVelocityChangerListener>();
    }

    public void StoreAngleEffect()
    {
        angleEffectAtStartOfThisFrame = angleEffectOnNextHit;
    }

    public void ApplySpin()
    {
        if (!velocityListener.collisionDetected ||
           angleEffectOnNextHit == 0)
        {
            velBeforeLastCollision = r2.velocity;
            return;
        }

        Vector2 velBefore = r2.velocity;

        float magnitudeBefore = r2.velocity.magnitude;
        // The rotation is about Vector3.back, so a positive angle turns the velocity clockwise in
        // the XY plane.
        Vector2 effectedVel = Quaternion.AngleAxis(angleEffectOnNextHit, Vector3.back) *
            r2.velocity;

        
        effectedVel = effectedVel.normalized * magnitudeBefore;
        r2.velocity = effectedVel;

        Debug.DrawLine(r2.position, r2.position + velBeforeLastCollision.normalized *
            lineLength, Color.red, debugRenderTime);
        Debug.DrawLine(r2.position, r2.position + velBefore.normalized *
            lineLength, Color.blue, debugRenderTime);
        Debug.DrawLine(r2.position, r2.position + r2.velocity.normalized *
            lineLength, Color.green, debugRenderTime);

        // With the default multiplier of 0.5, an angle of 10 becomes -5, and then 2.5 at the
        // following collision.
        angleEffectOnNextHit *= -1 * spinMultiplierAfterCollision;
        velBeforeLastCollision = r2.velocity;
    }
}
