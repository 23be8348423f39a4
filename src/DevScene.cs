/*
 * Handlers for a developer menu that write or clear PlayerPrefs values: saved login, language, low
 * resolution, sound, server host and a dev-button flag. The login, language and resolution
 * handlers quit the application right after saving, so the change only shows on the next launch.
 * The sound handlers apply the setting and pop the current scene. The host and dev-button handlers
 * only change the stored preference.
 */
using UnityEngine;
using CnControls;
using IceEngine;
using UnityEngine.UI;

public class DevScene : GameScreen 
{
    public void OnRemoveLoginData()
    {
        PlayerPrefs.DeleteKey(Authenticator.GetUserNamePref());
        PlayerPrefs.DeleteKey(Authenticator.GetPasswordPref());
        QuitGame();
    }

    public void OnSelectFi()
    {
        PlayerPrefs.SetString(TranslateLoader.languageKey, "fi");
        QuitGame();
    }

    public void OnSelectEn()
    {
        PlayerPrefs.SetString(TranslateLoader.languageKey, "en");
        QuitGame();
    }

    public void OnLowResolution()
    {
        PlayerPrefs.SetString(ResolutionChanger.PrefKeyResolution, "enabled");
        QuitGame();
    }

    public void OnNormalResolution() 
    {
        PlayerPrefs.DeleteKey(ResolutionChanger.PrefKeyResolution);
        QuitGame();
    }

    void QuitGame()
    {
        Application.Quit();
    }

    public void OnDisableSounds()
    {
        SoundManager.Instance.EnableSounds(false);
        ScreenManager.Instance.PopScene();
    }

    public void OnEnableSounds()
    {
        SoundManager.Instance.EnableSounds(true);
        ScreenManager.Instance.PopScene();
    }

    public void OnUseLocalhost()
    {
        string localhost = "192.168.1.128:44305";
        PlayerPrefs.SetString("CloudHost", localhost);
    }

    public void OnUseDefaultServer()
    {
        // Deleting the key leaves no host override stored, while each of the other server handlers
        // stores a host name.
        PlayerPrefs.DeleteKey("CloudHost");
    }

    public void OnUseUS()
    {
        PlayerPrefs.SetString("CloudHost", "game-us.example");
    }

    public void OnUseEU()
    {
        PlayerPrefs.SetString("CloudHost", "game-eu.example");
    }

    public void OnUseAsia()
    {
        PlayerPrefs.SetString("CloudHost", "game-asia.example");
    }

    public void AlwaysShowDevButton()
    {
        PlayerPrefs.SetInt("AlwaysShowDevButton", 1);
    }

    public void DontAlwaysShowDevButton()
    {
        PlayerPrefs.DeleteKey("AlwaysShowDevButton");
    }
    public void OnActivateGooglePlay()
    {
        // Each call adds another GooglePlayNameSetter to the object holding the Game component,
        // then starts its name check.
        FindObjectOfType<Game>().gameObject.AddComponent<GooglePlayNameSetter>().CheckNameFromGooglePlay();
    }
}
