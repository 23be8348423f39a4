using UnityEngine;

/// <summary>
/// When the developer option is stored, the game runs at half the resolution from the next start.
/// </summary>
public class ResolutionChanger : MonoBehaviour
{
    public const string PrefKeyResolution = "LowResolution";

    void Start()
    {
        if (PlayerPrefs.HasKey(PrefKeyResolution))
        {
            Screen.SetResolution(Screen.width / 2, Screen.height / 2, Screen.fullScreen);
        }
    }
}
