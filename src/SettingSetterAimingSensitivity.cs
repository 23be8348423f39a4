/*
 * At start, maps the stored cue sensitivity 0, 1 or 2 to the Aiming multipliers 0.75, 1 and 1.25.
 * Any other value falls back to the neutral 1.
 */
using UnityEngine;

public class SettingSetterAimingSensitivity : MonoBehaviour
{
    void Start()
    {
        int value = PersistedSettings.GetStatic(PersistedSettings.Setting.CUE_SENSITIVITY);
        float sensitivity;
        switch (value)
        {
            case 0:
                sensitivity = 0.75f;
                break;
            case 1:
                sensitivity = 1f;
                break;
            case 2:
                sensitivity = 1.25f;
                break;
            default:
                sensitivity = 1f;
                break;
        }

        GetComponent<Aiming>().sensitivity = sensitivity;
    }
}
