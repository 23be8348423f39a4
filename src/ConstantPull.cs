using UnityEngine;

/// <summary>
/// Pulls every body staying in its trigger toward this object's centre with a constant force.
/// </summary>
public class ConstantPull : MonoBehaviour
{
    public float force = 10f;

    public virtual void OnTriggerStay2D(Collider2D other)
    {
        Vector2 toCentre = (Vector2)transform.position - (Vector2)other.transform.position;
        other.GetComponent<Rigidbody2D>().AddForce(toCentre.normalized * force);
    }
}
