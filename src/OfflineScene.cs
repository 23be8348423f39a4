/*
 * Offline menu scene that exposes its editor-assigned GameState through a static property found on
 * first use from the scene instance. It marks the game state ready on Start and calls SceneResumed
 * when the scene is enabled again after a disable.
 */
using IceEngine;
using UnityEngine;

public class OfflineScene : GameScreen
{
    private static OfflineScene singleton;
    public GameState gameStateFromEditor;

    private bool wasDisabled;

    public static GameState gameState
    {
        get
        {
            if (singleton == null)
            {
                singleton = GameObject.FindObjectOfType<OfflineScene>();
                if (singleton == null)
                {
                    Debug.LogWarning("OfflineScene.gameState called from outside the Shop scene");
                    return null;
                }
            }
            return singleton.gameStateFromEditor;
        }
    }

    public override void Start()
    {
        base.Start();
        gameState.SceneReady();
    }

    public override void OnDisable()
    {
        base.OnDisable();

        // Never cleared, so every later enable counts as a resume.
        wasDisabled = true;
    }

    public override void OnEnable()
    {
        base.OnEnable();

        if (wasDisabled)
        {
            gameState.SceneResumed();
        }
    }
}
