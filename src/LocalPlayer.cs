/*
 * Player implementation for local play, where the network commands and most RPCs are empty. It
 * caches the game state and turn timer in Awake. Ending the game records the winner in the current
 * replay and reports the end to the game state.
 */
using UnityEngine;

public class LocalPlayer : MonoBehaviour, IPlayer {
    protected GameState gameState;
    protected TurnTimer turnTimer;

    public virtual void Awake(){
        gameState = IngameScene.gameState;
        turnTimer = FindObjectOfType<TurnTimer>();
    }

    public void RpcFireEventOnClient(GameState.Events e) {}
    public void CmdClientReadyToStart() {}
    public void CmdForfeit() { }
    public void RpcForfeit() { }

    public void RpcEnsureClockIsRunning() {
        turnTimer.EnsureClockIsRunning();
    }
    public void RpcGameEnded(bool serverWon) {
        SetWinnerIndex(serverWon);
        gameState.GameEnded(VictoryState.ServerWon);
    }
    public virtual void SetWinnerIndex(bool serverWon) {
        Replay replay = FindObjectOfType<Replay>();
        // Index 0 stands for the server side and 1 for the client.
        if (serverWon)
            replay.current.outcome.winningPlayerIndex = 0;
        else
            replay.current.outcome.winningPlayerIndex = 1;
    }
}
