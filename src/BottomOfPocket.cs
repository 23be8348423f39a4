/*
 * When a ball reaches this trigger, heavy drag slows it and its DistanceJoint2D is switched off.
 * Its physics object then moves to the Pocketed layer, and the game state is told the ball is
 * pocketed.
 */
using UnityEngine;

public class BottomOfPocket : MonoBehaviour
{
    GameState gameState;
    int pocketedLayer;

    void Awake()
    {
        gameState = IngameScene.gameState;
        pocketedLayer = LayerMask.NameToLayer("Pocketed");
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        other.GetComponent<Rigidbody2D>().drag = 15f;

        BallLink link = other.gameObject.GetComponentInParent<BallLink>();

        // Disable distance from cue, ball is nice and in the pocket
        other.GetComponent<DistanceJoint2D>().enabled = false;
        link.physics.layer = pocketedLayer;

        gameState.BallPocketedPhysics(link);
    }
}
