using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using IceEngine;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using Setting = PersistedSettings.Setting;

/// <summary>
/// The settings screen and the developer options screen as their prefabs would hold them, and the
/// console's view of what they change: each applied value, and the texts, sliders and pressed
/// buttons of these screens, printed when they change.
/// </summary>
public static class SettingsScreens
{
    static readonly Dictionary<string, string> shown = new Dictionary<string, string>();
    static GameScreen top;

    public static void Register()
    {
        Resources.RegisterPrefab("SettingsScene", Settings);
        Resources.RegisterPrefab("DevScene", Dev);
    }

    /// <summary>
    /// One part per setting. The screen is made under the persistent root, as the game's settings
    /// panel is a child of the ScreenManager object, and holds its own PersistedSettings, which its
    /// parts find among their parents; closing it makes the root's re-apply the stored values.
    /// Buttons are named for the click action.
    /// </summary>
    static GameObject Settings()
    {
        var go = new GameObject("SettingsScene");
        go.transform.SetParent(ScreenManager.Instance.transform, false);
        go.AddComponent<GameScreen>();
        go.AddComponent<GameState>();
        Slider(go, "Volume", Setting.VOLUME);
        Build.Child<SettingsEnableWhenZero>(go, "Muted").setting = Setting.VOLUME;
        Slider(go, "MusicVolume", Setting.MUSIC_VOLUME);
        Build.Child<SettingsDisableWhenZero>(go, "MusicOn").setting = Setting.MUSIC_VOLUME;
        Radio(go, Setting.FULLSCREEN, "Windowed", "Fullscreen");
        Increaser(go, "Graphics", Setting.GRAPHICS);
        Radio(go, Setting.VSYNC, "VsyncOff", "VsyncOn");
        Increaser(go, "Language", Setting.LANGUAGE);
        Radio(go, Setting.CUE_SENSITIVITY, "CueSlow", "CueNormal", "CueFast");
        Radio(go, Setting.AIM_ASSIST_LINE, "AimLineNone", "AimLineShort", "AimLineLong");
        Increaser(go, "AspectRatio", Setting.ASPECT_RATIO);
        Increaser(go, "Resolution", Setting.RESOLUTION);
        // Made last, so it starts after the parts: they hear the values it restores.
        go.AddComponent<PersistedSettings>();
        return go;
    }

    static void Slider(GameObject parent, string name, Setting setting)
    {
        var slider = Build.Child<Slider>(parent, name);
        slider.maxValue = 100;
        slider.wholeNumbers = true;
        slider.gameObject.AddComponent<SettingsSlider>().setting = setting;
    }

    /// <summary>
    /// Radio buttons for the values 0, 1, ...; the animator shows which one is pressed.
    /// </summary>
    static void Radio(GameObject parent, Setting setting, params string[] names)
    {
        for (int value = 0; value < names.Length; value++)
        {
            var button = Build.Child<Button>(parent, names[value]).gameObject;
            var animator = button.AddComponent<Animator>();
            animator.AddState("Normal", 0f);
            animator.AddState("Pressed", 0f);
            animator.AddTransition("Any", "Normal", "Normal");
            animator.AddTransition("Any", "Pressed", "Pressed");
            var settingsButton = button.AddComponent<SettingsButton>();
            settingsButton.setting = setting;
            settingsButton.value = value;
        }
    }

    /// <summary>
    /// The setting's text between a NAMEDown (-1) and a NAMEUp (+1) button.
    /// </summary>
    static void Increaser(GameObject parent, string name, Setting setting)
    {
        Build.Text(parent, name).gameObject.AddComponent<SettingsDisplayer>().setting = setting;
        foreach (int step in new[] { -1, 1 })
        {
            var increaser = Build.Child<Button>(parent, name + (step < 0 ? "Down" : "Up")).gameObject.AddComponent<SettingsIncreaser>();
            increaser.setting = setting;
            increaser.increase = step;
        }
    }

    /// <summary>
    /// Developer options: the handlers are DevScene's; the quality and server name texts show
    /// their debug tools' effect, and the room list goes to the log.
    /// </summary>
    static GameObject Dev()
    {
        var go = new GameObject("DevScene");
        go.AddComponent<DevScene>();
        go.AddComponent<GameState>();
        Build.Text(go, "Quality").gameObject.AddComponent<QualityChanger>();
        Build.Text(go, "ServerName").gameObject.AddComponent<ServerName>();
        go.AddComponent<MatchLister>();
        return go;
    }

    static readonly (string name, Func<string> value)[] applied =
    {
        ("volume", () => Number(AudioListener.volume)),
        ("music volume", () => Number(SoundManager.Instance.MusicVolume)),
        ("fullscreen", () => Screen.fullScreen ? "on" : "off"),
        ("resolution", () => Screen.width + " x " + Screen.height),
        ("quality", () => QualitySettings.names[QualitySettings.GetQualityLevel()]),
        ("vsync", () => QualitySettings.vSyncCount.ToString()),
        ("language", () => "English is " + Translate.String("English")),
        ("sounds", () => SoundManager.Instance.GetAudioClip((PoolSounds)0) != null ? "on" : "off"),
        ("cue sensitivity", () => Find<Aiming>(a => Number(a.sensitivity))),
        ("aim assist line", () => Find<AimingLine>(l => l.mode.ToString())),
        ("ball rim colour", () => Find<BallRimColor>(r => r.GetComponent<SpriteRenderer>().color.ToString())),
        ("shot paths drawn", () => Find<Replay>(r => r.GetComponentsInChildren<LineRenderer>().Count(l => l.positionCount > 0) + " balls")),
    };

    /// <summary>
    /// Called after every frame: prints what changed since the last call.
    /// </summary>
    public static void ShowChanges()
    {
        foreach (var probe in applied)
            Print("[applied] " + probe.name, probe.value());
        GameScreen screen = ScreenManager.Instance.PeekScene();
        if (screen != top)
        {
            top = screen;
            foreach (string key in shown.Keys.Where(k => !k.StartsWith("[applied]")).ToList())
                shown.Remove(key);
        }
        if (screen == null || (screen.name != "SettingsScene" && screen.name != "DevScene"))
            return;
        foreach (Transform part in screen.GetComponentsInChildren<Transform>(true))
            Print("[" + screen.name + "] " + part.name, State(part.gameObject));
    }

    static string State(GameObject part)
    {
        if (part.GetComponent<Text>() != null)
            return part.GetComponent<Text>().text;
        if (part.GetComponent<Slider>() != null)
            return Number(part.GetComponent<Slider>().value);
        if (part.GetComponent<Animator>() != null)
            return part.GetComponent<Animator>().currentState;
        if (part.GetComponent<SettingsEnableWhenZero>() != null || part.GetComponent<SettingsDisableWhenZero>() != null)
            return part.activeSelf ? "shown" : "hidden";
        return null;
    }

    static void Print(string key, string value)
    {
        string last;
        if (value == null || (shown.TryGetValue(key, out last) && last == value))
            return;
        shown[key] = value;
        Console.WriteLine(key + ": " + value);
    }

    static string Find<T>(Func<T, string> value) where T : Component
    {
        T found = Object.FindObjectOfType<T>();
        return found == null ? null : value(found);
    }

    static string Number(float value)
    {
        return value.ToString("0.##", CultureInfo.InvariantCulture);
    }
}
