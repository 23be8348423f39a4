/*
 * Shop scene that exposes its editor-assigned GameState through a static property found on first
 * use from the scene instance. It marks the game state ready on Start and resumes it whenever the
 * scene is enabled again after a disable. On exit it clears the server's preview item and syncs
 * activations to the server.
 */
using UnityEngine;
using IceEngine;

public class ShopScene : GameScreen
{
    private static ShopScene singleton;
    private bool wasDisabled;

    public GameState gameStateFromEditor;

    public static GameState gameState
    {
        get
        {
            if (singleton == null)
            {
                singleton = GameObject.FindObjectOfType<ShopScene>();
                if (singleton == null)
                {
                    Debug.LogWarning("ShopScene.gameState called from outside the Shop scene");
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

    public override void AnimateExit()
    {
        base.AnimateExit();

        // Tell the server we finished previewing our items
        WELTADORServer.Instance.previewItem = null;

        // Shop can add coins, and items may have been previewed
        WELTADORServer.Instance.SyncActivationsToServer();
    }

    public override void OnDisable()
    {
        base.OnDisable();

        // Never cleared, so each later enable counts as a resume.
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
