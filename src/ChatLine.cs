/*
 * Holds the UI Text that displays one chat line.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChatLine : MonoBehaviour
{
    public Text text;
}
