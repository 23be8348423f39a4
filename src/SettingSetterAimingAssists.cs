/*
 * At start, casts the stored aim-assist integer to the AimingLine's mode.
 */
using UnityEngine;

public class SettingSetterAimingAssists : MonoBehaviour
{
    void Start()
    {
        int value = PersistedSettings.GetStatic(PersistedSettings.Setting.AIM_ASSIST_LINE);
        GetComponent<AimingLine>().mode = (AimingLine.Mode) value;
    }
}
