/*
 * Ties a ball's three child objects together: a mesh for graphics, a 2D rigidbody for physics, and
 * sprites for gloss. Callers copy positions between graphics and physics in either direction,
 * toggle rendering and colliders, and set layers. A ball counts as pocketed when its physics
 * object sits on the Pocketed layer.
 */
using UnityEngine;

public class BallLink : MonoBehaviour
{
    public GameObject graphics { get; private set; }
    public GameObject physics { get; private set; }
    public GameObject gloss { get; private set; }
    int pocketedLayer;        
    Vector3 tmp = new Vector3();
    void Awake()
    {
        // Each reference is the object that holds the first matching component found on this
        // object or below it.
        graphics = GetComponentInChildren<MeshRenderer>().gameObject;
        physics = GetComponentInChildren<Rigidbody2D>().gameObject;
        gloss = GetComponentInChildren<SpriteRenderer>().gameObject;
        pocketedLayer = LayerMask.NameToLayer("Pocketed");
    }

    public bool IsPocketed()
    {
        return physics.layer == pocketedLayer;
    }

    public void Show(bool status)
    {
        graphics.GetComponent<MeshRenderer>().enabled = status;
        // Gloss sprites are looked up again on each call, so sprites added under gloss later are
        // covered too.
        SpriteRenderer[] spriteRenderers = gloss.GetComponentsInChildren<SpriteRenderer>();
        for (int i = 0; i < spriteRenderers.Length; i++)
        {
            spriteRenderers[i].enabled = status;
        }
    }

    public void EnableColliders(bool status)
    {
        CircleCollider2D[] colliders = physics.GetComponentsInChildren<CircleCollider2D>();
        for (int i = 0; i < colliders.Length; i++)
        {
            colliders[i].enabled = status;
        }
    }

    public void SetGraphicsTransform(Vector2 pos, Quaternion rot)
    {
        // Keeps the graphics object's current z, so only the 2D position changes; the gloss gets
        // the same position.
        tmp.Set(pos.x, pos.y, graphics.transform.position.z);
        graphics.transform.position = tmp;
        graphics.transform.rotation = rot;
        gloss.transform.position = tmp;
    }

    public void UpdateGraphicsPos()
    {
        graphics.transform.position = physics.transform.position;
        gloss.transform.position = physics.transform.position;
    }

    public void UpdatePhysicsPos()
    {
        physics.transform.position = graphics.transform.position;
    }

    public void SetLayerAll(int newLayer)
    {
        SetLayerRecursively(transform, newLayer);
    }

    public void SetLayerGraphics(int newLayer)
    {
        SetLayerRecursively(graphics.transform, newLayer);
        SetLayerRecursively(gloss.transform, newLayer);
    }

    public void SetLayerPhysics(int newLayer)
    {
        SetLayerRecursively(physics.transform, newLayer);
    }

    static void SetLayerRecursively(Transform t, int newLayer)
    {
        t.gameObject.layer = newLayer;
        // Iterating a Transform visits only its direct children; the recursion reaches deeper
        // levels.
        foreach (Transform child in t.transform)
        {
            SetLayerRecursively(child, newLayer);
        }
    }
}
