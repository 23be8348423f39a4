/*
 * Each call applies an impulse against the velocity: mass × velocity × deltaTime × coefficient,
 * with the coefficient doubled to 0.9 below speed 5.
 */
using UnityEngine;

public class Friction : MonoBehaviour
{
    Rigidbody2D rigid2d;
    public AnimationCurve fractionOfVelocityLostPerSecond;

    void Awake()
    {
        rigid2d = GetComponent<Rigidbody2D>();
    }

    void Start()
    {
    }

    public void ApplyFriction()
    {
        if (!enabled) return;

        float frictionCoeff = 0.45f;
        if (rigid2d.velocity.magnitude < 5f)
        {
            frictionCoeff *= 2f;
        }

        // For example, at speed 4 over a 0.02 s frame, 0.9 × 0.02 removes 1.8% of the velocity.
        rigid2d.AddForce(rigid2d.mass * -rigid2d.velocity *
            Time.deltaTime * frictionCoeff, ForceMode2D.Impulse);
    }
}
