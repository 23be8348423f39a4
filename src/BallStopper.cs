/*
 * Any collider entering this trigger is halted, loses its drag and has its ball's colliders
 * disabled through its BallLink.
 */
using UnityEngine;

public class BallStopper : MonoBehaviour
{
    void OnTriggerEnter2D(Collider2D coll)
    {
        coll.gameObject.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
        coll.gameObject.GetComponent<Rigidbody2D>().drag = 0;
        coll.gameObject.GetComponentInParent<BallLink>().EnableColliders(false);
    }
}
