using System;
using System.IO;
using System.Linq;
using IceEngine;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;
using Setting = PersistedSettings.Setting;

/// <summary>
/// Settings, developer options, sounds on and off, and the debug tools, used as a player or a
/// developer would from the host.
/// </summary>
public class SettingsTests
{
    /// <summary>
    /// The settings component attached to the screen manager.
    /// </summary>
    static PersistedSettings Settings { get { return ScreenManager.Instance.GetComponent<PersistedSettings>(); } }

    /// <summary>
    /// Picks the last matching Text, because more than one screen may hold a text with that name;
    /// Linq's Last throws if none match.
    /// </summary>
    static string Text(string name)
    {
        return Object.FindObjectsOfType<Text>().Last(t => t.name == name).text;
    }

    /// <summary>
    /// Starts the game with no server on a temporary prefs file, changes settings on the screen,
    /// restarts on the same file, and checks that the changes were applied and kept.
    /// </summary>
    [Fact]
    public void SettingsChangedOnTheScreenAreAppliedAndRestoredAfterRestart()
    {
        string prefs = GameRunner.TempPrefs();
        try
        {
            using (var game = new GameRunner(prefsFile: prefs))
            {
                game.Frames(0.1f);
                // Defaults on a fresh prefs file: the master volume is 0.5 and is stored as the
                // integer 50.
                Assert.Equal(0.5f, AudioListener.volume);
                Assert.Equal(0.25f, SoundManager.Instance.MusicVolume);
                Assert.True(Screen.fullScreen);
                Assert.Equal(2, QualitySettings.GetQualityLevel());
                Assert.Equal(1, QualitySettings.vSyncCount);
                Assert.Equal(50, PlayerPrefs.GetInt("SETTINGS_VOLUME"));

                game.Do("press PushScene SettingsScene");
                Assert.Equal("High", Text("Graphics"));
                // Sliders take percentages: 20 gives 0.2 and 60 gives 0.6.
                foreach (string action in new[] { "slide Volume 20", "slide MusicVolume 60", "click Windowed", "click VsyncOff",
                    "click GraphicsDown", "click LanguageUp", "click CueFast", "click AimLineShort" })
                    game.Do(action);
                Assert.Equal(0.2f, AudioListener.volume, 4);
                Assert.Equal(0.6f, SoundManager.Instance.MusicVolume, 4);
                Assert.False(Screen.fullScreen);
                Assert.Equal(0, QualitySettings.vSyncCount);
                Assert.Equal("Medium", Text("Graphics"));
                Assert.Equal("Finnish", Text("Language"));
                game.Do("back");
            }
            using (var game = new GameRunner(prefsFile: prefs))
            {
                game.Frames(2.5f);
                Assert.Equal(0.2f, AudioListener.volume, 4);
                Assert.Equal(0.6f, SoundManager.Instance.MusicVolume, 4);
                Assert.False(Screen.fullScreen);
                Assert.Equal(0, QualitySettings.vSyncCount);
                // One step down from High gives quality level 1 (Medium) after the restart.
                Assert.Equal(1, QualitySettings.GetQualityLevel());
                // With the language moved one step up to Finnish, the string "English" comes back
                // translated.
                Assert.Equal("Englanti", Translate.String("English"));

                // No game server: the player closes the Connecting popup.
                game.Do("press CancelButtonHandler");
                game.Do("press OnPlayOffline");
                game.Do("press OnTwoPlayer");
                // Every aiming and aiming-line object in the two-player game picks up the cue and
                // aim-line choices saved before the restart.
                Assert.All(Object.FindObjectsOfType<Aiming>(), a => Assert.Equal(1.25f, a.sensitivity));
                Assert.All(Object.FindObjectsOfType<AimingLine>(), l => Assert.Equal(AimingLine.Mode.Short, l.mode));
            }
        }
        finally
        {
            File.Delete(prefs);
        }
    }

    /// <summary>
    /// The stand-in display offers 4:3 (800 x 600, 1024 x 768), 16:9 (1280 x 720, 1366 x 768,
    /// 1600 x 900, 1920 x 1080) and 8:5 (1280 x 800, 1920 x 1200), and starts at 1280 x 720.
    /// </summary>
    [Fact]
    public void ResolutionsAreGroupedByAspectRatioAndTheChosenOneApplied()
    {
        using (var game = new GameRunner())
        {
            game.Frames(0.1f);
            // Aspect index 1 is 16:9, and resolution index 0 in that list is 1280 x 720.
            Assert.Equal(1, Settings.Get(Setting.ASPECT_RATIO));
            Assert.Equal(0, Settings.Get(Setting.RESOLUTION));
            Assert.Equal(1280, Screen.width);

            game.Do("press PushScene SettingsScene");
            Assert.Equal("16:9", Text("AspectRatio"));
            // Moving to 8:5 applies that list's first entry, 1280 x 800.
            game.Do("click AspectRatioUp");
            Assert.Equal("8:5", Text("AspectRatio"));
            Assert.Equal((1280, 800), (Screen.width, Screen.height));
            game.Do("click ResolutionUp");
            // The 8:5 list has two entries, and after two ups it still shows 1920 x 1200, so the
            // index stops at the end instead of wrapping.
            game.Do("click ResolutionUp");
            Assert.Equal("1920 x 1200", Text("Resolution"));
            Assert.Equal((1920, 1200), (Screen.width, Screen.height));
            game.Do("click AspectRatioDown");
            // Going down to 16:9 and then 4:3 lands on 1024 x 768, index 1 of the 4:3 list, which
            // matches the index of 1920 x 1200 in the 8:5 list.
            game.Do("click AspectRatioDown");
            Assert.Equal("4:3", Text("AspectRatio"));
            Assert.Equal((1024, 768), (Screen.width, Screen.height));
            game.Do("click ResolutionUp");
            // 1024 x 768 is the last 4:3 entry, so ResolutionUp leaves it unchanged.
            Assert.Equal((1024, 768), (Screen.width, Screen.height));
        }
    }

    [Fact]
    public void DeveloperOptionsTakeEffectOnTheNextStart()
    {
        string prefs = GameRunner.TempPrefs();
        try
        {
            using (var server = new ServerProcess())
            {
                string user;
                using (var game = new GameRunner(server.Url, prefs) { Paced = true })
                {
                    Assert.True(game.RunUntil(() => game.Logged("Authenticated successfully"), 30));
                    // The user name is read after sign-in so the second start can show that a new
                    // account was registered.
                    user = PlayerPrefs.GetString("username");
                    game.Do("press PushScene DevScene");
                    // The developer screen names a local server by its port.
                    Assert.Equal("local:" + server.Port, Text("ServerName"));
                    Assert.True(game.Logged(" matches"));
                    Assert.Equal("Q: Simple", Text("Quality"));
                    game.Do("press ShiftQuality");
                    Assert.Equal("Q: Good", Text("Quality"));
                    game.Do("press OnUseUS");
                    Assert.Equal("game-us.example", PlayerPrefs.GetString("CloudHost"));
                    game.Do("press AlwaysShowDevButton");
                    Assert.Equal(1, PlayerPrefs.GetInt("AlwaysShowDevButton"));
                    // The low-resolution option asks the game to quit; the 640 x 360 size is
                    // checked after the next start.
                    game.Do("press OnLowResolution");
                    Assert.True(Engine.QuitRequested);
                    // Removing the login data deletes the stored user name, so the next start
                    // registers again.
                    game.Do("press OnRemoveLoginData");
                    Assert.False(PlayerPrefs.HasKey("username"));
                }
                using (var game = new GameRunner(server.Url, prefs) { Paced = true })
                {
                    Assert.True(game.RunUntil(() => game.Logged("Authenticated successfully"), 30));
                    Assert.True(game.Logged("registering at " + server.Url));
                    Assert.NotEqual(user, PlayerPrefs.GetString("username"));
                    Assert.Equal((640, 360), (Screen.width, Screen.height));
                }
            }
        }
        finally
        {
            File.Delete(prefs);
        }
    }

    [Fact]
    public void SoundsTurnOffAndOnFromTheDeveloperOptions()
    {
        using (var game = new GameRunner())
        {
            game.Frames(0.1f);
            Assert.NotNull(SoundManager.Instance.GetAudioClip(PoolSounds.Next_Turn));
            game.Do("press PushScene DevScene");
            game.Do("press OnDisableSounds");
            // Disabling sounds also closes the developer screen, so it has to be pushed again
            // before sounds are enabled.
            Assert.IsNotType<DevScene>(game.Top);
            Assert.Null(SoundManager.Instance.GetAudioClip(PoolSounds.Next_Turn));
            // The prefs key exists only while sounds are off; enabling them deletes it.
            Assert.True(PlayerPrefs.HasKey("SoundDisabled"));
            game.Do("press PushScene DevScene");
            game.Do("press OnEnableSounds");
            Assert.NotNull(SoundManager.Instance.GetAudioClip(PoolSounds.Next_Turn));
            Assert.False(PlayerPrefs.HasKey("SoundDisabled"));
        }
    }

    [Fact]
    public void DebugKeysShowPacketTotalsShotPathsAndRimColours()
    {
        // A static flag, reset in finally so that later tests run without debug keys.
        RuntimeConfiguration.debugKeysEnabled = true;
        try
        {
            using (var match = new OfflineMatch())
            {
                match.Shoot(0, 1f);
                var rim = match.Ball(1).gloss.GetComponent<SpriteRenderer>();
                // The rim starts almost transparent black; P switches it to an opaque green.
                Assert.Equal(new Color(0, 0, 0, 0.32f), rim.color);
                match.Game.Do("key P");
                Assert.Equal(new Color(0.06f, 0.4f, 0.027f, 1f), rim.color);

                var paths = match.Replay.GetComponentsInChildren<LineRenderer>();
                // No shot paths are drawn at first; R draws at least one, and a second R clears
                // them all.
                Assert.All(paths, l => Assert.Equal(0, l.positionCount));
                match.Game.Do("key R");
                Assert.Contains(paths, l => l.positionCount > 0);
                match.Game.Do("key R");
                Assert.All(paths, l => Assert.Equal(0, l.positionCount));

                match.Game.Do("key T");
                // T writes the packet totals to the log.
                Assert.True(match.Game.Logged("Total: "));
            }
        }
        finally
        {
            RuntimeConfiguration.debugKeysEnabled = false;
        }
    }
}
