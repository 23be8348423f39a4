/*
 * Pause popup whose forfeit action ends the current match. Awake captures the game client and the
 * in-game GameState, and OnForfeit only logs a warning if either is missing. Offline, it leaves by
 * popping all popups and the scene. Online, it records forfeit analytics, picks a path by whether
 * the client's MatchConnectorServer is active, sends the forfeit and ends the game with the other
 * side as winner.
 */
using IceEngine;
using UnityEngine;

public class PausePopup : PopupScreen
{
    private IGameClient gameClient;
    private GameState gameState;
    private MatchConnectorServer server;

    void Awake()
    {
        gameClient = GameObject.FindObjectOfType<IGameClient>();
        // Read from IngameScene, so this is null when the popup is opened outside that scene.
        gameState = IngameScene.gameState;
    }

    public void OnForfeit()
    {
        if (gameClient == null || gameState == null)
        {
            Debug.LogWarning("In PausePopup.OnForfeit, gameClient or gameState was null. Was the scene somehow popped or the popup created outside the IngameScene?");
        }
        else
        {
            SoundManager.Instance.PlayMenuSound(PoolSounds.Menu_Button_Click);

            // Offline matches just leave: popups and then the scene are popped, with no analytics
            // or forfeit message.
            if (gameClient.offline)
            {
                ScreenManager.Instance.PopAllActivePopups();
                ScreenManager.Instance.PopScene();
            }
            else
            {
                AnalyticsGameStuckForfeit analytics = GameObject.FindObjectOfType<AnalyticsGameStuckForfeit>();
                if(!analytics) {
                    Debug.LogWarning("Couldn't find analytics for stuck games");
                }else {
                    analytics.Forfeited();
                }
                AnalyticsPool.Event(AnalyticsEvents.MatchEndedForfeited);
                server = gameClient.GetComponent<MatchConnectorServer>();
                // The host forfeits through an RPC and records a client win; the other side sends
                // a command and records a server win, so the forfeiting side loses either way.
                if (server.active)
                {
                    gameClient.player.RpcForfeit();
                    gameState.GameEnded(VictoryState.ClientWon);
                }
                else
                {
                    gameClient.player.CmdForfeit();
                    gameState.GameEnded(VictoryState.ServerWon);
                }
            }
        }
    }
}
