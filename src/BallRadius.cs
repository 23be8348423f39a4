/*
 * World-space radius: the collider radius times the object's lossy x scale.
 */
using UnityEngine;

public class BallRadius : MonoBehaviour
{
    public float GetRadius()
    {
        return GetComponent<CircleCollider2D>().radius * transform.lossyScale.x;
    }
}
