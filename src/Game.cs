using UnityEngine;

/// <summary>
/// Marks the persistent root object, so screens can find it to add components to it.
/// </summary>
public class Game : MonoBehaviour
{
}
