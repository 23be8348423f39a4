/*
 * Scene component for a match that exposes its editor-assigned GameState and full TableArea
 * through static properties. These properties find the scene instance on first use and return null
 * with a warning outside this scene. On Start it marks the game state ready, keeps the screen
 * awake, stops the music and hides the chat panel. AnimateExit reports the exit and restores the
 * system sleep setting, OnDestroy resumes the music and shows the chat again, and the back button
 * opens the pause button's pause.
 */
using UnityEngine;
using CnControls;
using IceEngine;

public class IngameScene : GameScreen
{
    /// <summary>
    /// Shared by both static properties; whichever is read first caches the instance for the other.
    /// </summary>
    private static IngameScene singleton;
    public GameState gameStateFromEditor;
    public TableArea fullTableAreaFromEditor;

    private PauseButton pauseButton;

    public static GameState gameState
    {
        get
        {
            if (singleton == null)
            {
                singleton = GameObject.FindObjectOfType<IngameScene>();
                if (singleton == null)
                {
                     Debug.LogWarning("IngameScene.gameState called from outside the Ingame scene");
                     return null;
                }
            }
            return singleton.gameStateFromEditor;
        }
    }

    public static TableArea fullTableArea
    {
        get
        {
            if (singleton == null)
            {
                singleton = GameObject.FindObjectOfType<IngameScene>();
                if (singleton == null)
                {
                    Debug.LogWarning("IngameScene.fullTableArea called from outside the Ingame scene");
                    return null;
                }
            }
            return singleton.fullTableAreaFromEditor;
        }
    }

    public override void Start()
    {
        base.Start();

        gameState.SceneReady();
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        // Cached once here for OnBackButton to use.
        pauseButton = GameObject.FindObjectOfType<PauseButton>();

        SoundManager.Instance.StopMusic();

        if (ChatPanel.Instance != null)
        {
            ChatPanel.Instance.Hide();
        }
    }

    public override void AnimateExit()
    {
        base.AnimateExit();
        gameState.ExitScene();

        // Undoes the never-sleep setting applied in Start.
        Screen.sleepTimeout = SleepTimeout.SystemSetting;
    }

    public override void OnBackButton()
    {
        pauseButton.OnPause();
    }

    void OnDestroy()
    {
        SoundManager.Instance.ResumeMusic();

        if (ChatPanel.Instance != null)
        {
            ChatPanel.Instance.Show();
        }
    }
}
