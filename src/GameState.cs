/*
 * Links the scene's components through C# events: one component subscribes to OnFoo and another
 * calls Foo, which runs the current subscribers at once, in the order they subscribed, on the
 * caller's thread. Nothing is kept besides the subscriber lists, so a listener added after a raise
 * misses it. GetActivationFunctionForEvent maps the events that travel between the two sides from
 * their Events value to a raising method. GameStateSerializer, for instance, listens to
 * OnNetworkStarted and OnRealtimeStarted, and on resume raises CueBallMoved, RealtimeStarted, then
 * MyRealtimeStarted or OtherPlayersRealtimeStarted.
 */
using UnityEngine;

/// <summary>
/// Event hub of one screen. Every event OnFoo has a public method Foo that raises it; raising an
/// event nobody listens to does nothing.
/// </summary>
public class GameState : MonoBehaviour
{
    public delegate void StateChange();
    public delegate void VictoryChange(VictoryState state);
    /// <summary>
    /// versionRoot is the object that carries the match's network components; GameStateSerializer
    /// takes IGameClient and IBufferedClient from it.
    /// </summary>
    public delegate void NetworkChange(GameObject versionRoot);
    public delegate void VectorChange(Vector2 v);
    public delegate void BallChange(BallLink ball);
    public delegate void BallHitChange(BallLink ball, Vector2 deltaV);
    public delegate void RecordChange(FullTurnRecord record);
    public delegate void ColorChange(BallType.Type leftType);
    /// <summary>
    /// Shared by ObjectBallsPocketed and Streak: myTurn comes first, and the int is the amount for
    /// the first and the streak for the second.
    /// </summary>
    public delegate void PocketingChange(bool myTurn, int amount);
    public delegate void MessageChange(string msg);
    public delegate void OpponentChange(OpponentInfoDTO dto);

    /// <summary>
    /// Events one side can fire on the other; they travel as their int value, so the order must
    /// stay the same on both ends.
    /// </summary>
    public enum Events { OnGameStarted, OnCueBallMoved, OnRealtimeStarted, OnOtherPlayersRealtimeStarted }

    /// <summary>
    /// Maps an Events value received from the other side to the method that raises it here; the
    /// delegate is bound to this instance, so calling it raises this hub's event.
    /// </summary>
    public StateChange GetActivationFunctionForEvent(Events e)
    {
        switch (e)
        {
            case Events.OnGameStarted: return GameStarted;
            case Events.OnCueBallMoved: return CueBallMoved;
            case Events.OnRealtimeStarted: return RealtimeStarted;
            // Any value not listed falls here, so an unknown int cast to Events, such as
            // (Events)7, also raises OtherPlayersRealtimeStarted.
            default: return OtherPlayersRealtimeStarted;
        }
    }

    // Screens
    public event StateChange OnSceneReady; public void SceneReady() { OnSceneReady?.Invoke(); }
    /// <summary>
    /// Each raise reads the subscriber list once, so a handler added or removed during a raise is
    /// only seen by the next raise.
    /// </summary>
    public event StateChange OnSceneResumed; public void SceneResumed() { OnSceneResumed?.Invoke(); }
    public event StateChange OnExitScene; public void ExitScene() { OnExitScene?.Invoke(); }
    public event StateChange OnPopup; public void Popup() { OnPopup?.Invoke(); }
    public event StateChange OnExitPopup; public void ExitPopup() { OnExitPopup?.Invoke(); }

    // Connection
    public event NetworkChange OnNetworkStarted; public void NetworkStarted(GameObject versionRoot) { OnNetworkStarted?.Invoke(versionRoot); }
    public event StateChange OnPlayersConnected; public void PlayersConnected() { OnPlayersConnected?.Invoke(); }
    /// <summary>
    /// A handler that throws stops the rest of that event's handlers, and the exception reaches
    /// whoever called the raising method.
    /// </summary>
    public event StateChange OnMatchDisconnect; public void MatchDisconnect() { OnMatchDisconnect?.Invoke(); }
    public event StateChange OnMatchReconnect; public void MatchReconnect() { OnMatchReconnect?.Invoke(); }
    public event StateChange OnRelayDisconnect; public void RelayDisconnect() { OnRelayDisconnect?.Invoke(); }
    public event StateChange OnRelayReconnect; public void RelayReconnect() { OnRelayReconnect?.Invoke(); }

    // Match flow
    public event StateChange OnGameStarted; public void GameStarted() { OnGameStarted?.Invoke(); }
    public event VictoryChange OnGameEnded; public void GameEnded(VictoryState state) { OnGameEnded?.Invoke(state); }
    /// <summary>
    /// Bool form of GameEnded: true raises OnGameEnded with VictoryState.ServerWon and false with
    /// ClientWon, so listeners only ever see a VictoryState.
    /// </summary>
    public void GameEnded(bool serverWon) { GameEnded(serverWon ? VictoryState.ServerWon : VictoryState.ClientWon); }
    /// <summary>
    /// Raised for each turn on both sides; GameStateSerializer.Apply follows it with
    /// MyRealtimeStarted or OtherPlayersRealtimeStarted by comparing the current player index with
    /// 0 for the host and 1 otherwise.
    /// </summary>
    public event StateChange OnRealtimeStarted; public void RealtimeStarted() { OnRealtimeStarted?.Invoke(); }
    public event StateChange OnMyRealtimeStarted; public void MyRealtimeStarted() { OnMyRealtimeStarted?.Invoke(); }
    public event StateChange OnOtherPlayersRealtimeStarted; public void OtherPlayersRealtimeStarted() { OnOtherPlayersRealtimeStarted?.Invoke(); }
    public event StateChange OnReplayStarted; public void ReplayStarted() { OnReplayStarted?.Invoke(); }
    public event StateChange OnMyReplayStarted; public void MyReplayStarted() { OnMyReplayStarted?.Invoke(); }
    public event StateChange OnOtherPlayersReplayStarted; public void OtherPlayersReplayStarted() { OnOtherPlayersReplayStarted?.Invoke(); }
    public event StateChange OnReplayDone; public void ReplayDone() { OnReplayDone?.Invoke(); }
    public event StateChange OnReplayAccepted; public void ReplayAccepted() { OnReplayAccepted?.Invoke(); }
    public event RecordChange OnRecordingDone; public void RecordingDone(FullTurnRecord record) { OnRecordingDone?.Invoke(record); }
    public event StateChange OnTimeOut; public void TimeOut() { OnTimeOut?.Invoke(); }
    public event StateChange OnTimeOutVisual; public void TimeOutVisual() { OnTimeOutVisual?.Invoke(); }
    public event StateChange OnBreakOver; public void BreakOver() { OnBreakOver?.Invoke(); }
    public event ColorChange OnColorDecided; public void ColorDecided(BallType.Type leftType) { OnColorDecided?.Invoke(leftType); }
    public event MessageChange OnMessageToScreen; public void MessageToScreen(string msg) { OnMessageToScreen?.Invoke(msg); }

    // Shots and balls
    public event VectorChange OnHitRequested; public void HitRequested(Vector2 v) { OnHitRequested?.Invoke(v); }
    public event StateChange OnHitAnimStarted; public void HitAnimStarted() { OnHitAnimStarted?.Invoke(); }
    public event StateChange OnHitAnimDone; public void HitAnimDone() { OnHitAnimDone?.Invoke(); }
    public event StateChange OnCueBallHit; public void CueBallHit() { OnCueBallHit?.Invoke(); }
    public event StateChange OnBallsStoppedMoving; public void BallsStoppedMoving() { OnBallsStoppedMoving?.Invoke(); }
    public event BallHitChange OnBallHit; public void BallHit(BallLink ball, Vector2 deltaV) { OnBallHit?.Invoke(ball, deltaV); }
    public event BallChange OnBallPocketedPhysics; public void BallPocketedPhysics(BallLink ball) { OnBallPocketedPhysics?.Invoke(ball); }
    public event BallChange OnBallPocketedGraphics; public void BallPocketedGraphics(BallLink ball) { OnBallPocketedGraphics?.Invoke(ball); }
    /// <summary>
    /// The method's name differs from its event's name, so search for both when tracing pocketing.
    /// </summary>
    public event PocketingChange OnObjectBallPocketed; public void ObjectBallsPocketed(bool myTurn, int amount) { OnObjectBallPocketed?.Invoke(myTurn, amount); }
    public event PocketingChange OnStreak; public void Streak(bool myTurn, int streak) { OnStreak?.Invoke(myTurn, streak); }
    /// <summary>
    /// Also raised through Events.OnCueBallMoved from the other side, and by GameStateSerializer
    /// after it restores ball positions.
    /// </summary>
    public event StateChange OnCueBallMoved; public void CueBallMoved() { OnCueBallMoved?.Invoke(); }
    public event VectorChange OnCueBallDragged; public void CueBallDragged(Vector2 v) { OnCueBallDragged?.Invoke(v); }
    public event StateChange OnBallInHand; public void BallInHand() { OnBallInHand?.Invoke(); }

    // Game server answers
    public event OpponentChange OnOpponentFound; public void OpponentFound(OpponentInfoDTO dto) { OnOpponentFound?.Invoke(dto); }
    public event StateChange OnPlayerInfoReceived; public void PlayerInfoReceived() { OnPlayerInfoReceived?.Invoke(); }
    public event StateChange OnInventoryReceived; public void InventoryReceived() { OnInventoryReceived?.Invoke(); }
    public event StateChange OnTournamentCardsUpdated; public void TournamentCardsUpdated() { OnTournamentCardsUpdated?.Invoke(); }
    public event StateChange OnLocationStatsReceived; public void LocationStatsReceived() { OnLocationStatsReceived?.Invoke(); }
    public event StateChange OnTournamentWinningsClaimed; public void TournamentWinningsClaimed() { OnTournamentWinningsClaimed?.Invoke(); }
}
