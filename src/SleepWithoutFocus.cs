/*
 * Records in a private flag, which starts true, whether the application has focus.
 */
using UnityEngine;

public class SleepWithoutFocus : MonoBehaviour
{
    private bool focus = true;

    void OnApplicationFocus(bool focusStatus)
    {
        focus = focusStatus;
    }
}
