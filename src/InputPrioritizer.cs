using UnityEngine;

/// <summary>
/// Decides which input consumer owns the pointer. Touching the table area hands it to aiming, and
/// aiming hands it back when its press ends.
/// </summary>
public class InputPrioritizer : MonoBehaviour
{
    public enum InputMode { None, Aiming }

    public InputMode activeMode { get; private set; }

    public void setActive(InputMode mode)
    {
        activeMode = mode;
    }
}
