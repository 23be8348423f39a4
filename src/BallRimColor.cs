/*
 * Sets this sprite's colour from a fixed palette. When debug keys are enabled, each P press steps
 * to the next entry and wraps to the first after the last.
 */
using UnityEngine;

public class BallRimColor : MonoBehaviour
{
    Color[] colors;
    int index = 0;
    SpriteRenderer sprite;

    void Start()
    {
        sprite = GetComponent<SpriteRenderer>();
        colors = new Color[]
        {
            new Color(0, 0, 0, 0.32f),
            new Color(0.06f, 0.4f, 0.027f, 1f), // Baize green
            new Color(1, 1, 1, 0.8f),
            new Color(0, 0, 0, 0.7f),
            Color.gray,
            Color.white,
            Color.black,
            Color.clear
        };
        UpdateColor();
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.P) && RuntimeConfiguration.debugKeysEnabled)
        {
            index++;
            if (index >= colors.Length)
                index = 0;

            UpdateColor();
        }
    }

    void UpdateColor()
    {
        // Without a SpriteRenderer, cycling only advances index.
        if (!sprite) return;

        sprite.color = colors[index];
    }
}
