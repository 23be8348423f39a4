/*
 * Catches balls whose centre lies inside the pocket circle. Each one is tethered by its
 * DistanceJoint2D so it cannot move farther from the pocket centre than when first caught, gets
 * heavy drag, and then has the base pull applied. Balls already on the Pocketed layer are ignored.
 */
using UnityEngine;

public class Pocket : ConstantPull
{
    CircleCollider2D circleCollider;

    int pocketedLayer;

    void Awake()
    {
        circleCollider = GetComponent<CircleCollider2D>();

        pocketedLayer = LayerMask.NameToLayer("Pocketed");
    }

    public void OnTriggerStay2D(Collider2D other)
    {
        if (circleCollider.OverlapPoint(other.gameObject.transform.position) && other.gameObject.layer != pocketedLayer)
        {
            UpdateJoint(other);
            other.GetComponent<Rigidbody2D>().drag = 15;
            base.OnTriggerStay2D(other);
        }
    }

    void UpdateJoint(Collider2D other)
    {
        DistanceJoint2D joint = other.GetComponent<DistanceJoint2D>();

        // Already tethered, so the distance from the first capture is kept.
        if (joint.enabled)
            return;

        joint.connectedAnchor = transform.position;
        joint.distance = GetDst(other);
        joint.maxDistanceOnly = true;
        joint.enableCollision = true;
        joint.enabled = true;
    }

    float GetDst(Collider2D other)
    {
        float dst = ((Vector2)transform.position - (Vector2)other.gameObject.transform.position).magnitude;

        return dst;
    }
}
