/*
 * Networked match control for one player object. The Rpc and Cmd methods send game-state events,
 * ready signals, match results and forfeits through the buffered client, and the Deserialize
 * handlers registered in Start apply each message on the receiving side. Handlers update the game
 * state and the replay's recorded outcome, where winner index 0 is the server player and 1 the
 * client player. Awake must run before Start, because registration uses the buffered client found
 * in Awake.
 */
using UnityEngine;

public class Player : MonoBehaviour, IPlayer 
{
    protected GameState gameState;
    protected IGameClient gameClient;
    protected TurnTimer turnTimer;
    protected IBufferedClient bufferedClient;
    protected Replay replay;
    protected TurnRecordStorage storage;

    /// <summary>
    /// Takes the client interfaces from this GameObject and the timer, replay and storage from the
    /// scene. Subclasses that override Awake must call this base, or these fields stay null.
    /// </summary>
    public virtual void Awake ()
    {
        gameState = IngameScene.gameState;
        gameClient = this.GetComponent<IGameClient>();
        turnTimer = FindObjectOfType<TurnTimer>();
        replay = FindObjectOfType<Replay>();
        bufferedClient = this.GetComponent<IBufferedClient>();
        storage = FindObjectOfType<TurnRecordStorage>();
    }

    public virtual void Start ()
    {
        RegisterToListen();
    }

    void RegisterToListen()
    {
        bufferedClient.RegisterHandler(PoolMsgType.GameStateEvent, DeserializeGameStateEvent);
        bufferedClient.RegisterHandler(PoolMsgType.ClientReadyToStart, DeserializeClientReadyToStart);
        bufferedClient.RegisterHandler(PoolMsgType.GameEnded, DeserializeGameEnded);
        bufferedClient.RegisterHandler(PoolMsgType.ClientForfeit, DeserializeClientForfeit);
        bufferedClient.RegisterHandler(PoolMsgType.ServerForfeit, DeserializeServerForfeit);
    }

    public virtual void RpcFireEventOnClient(GameState.Events e)
    {
        bufferedClient.Send(new IntMessage() { messageType = PoolMsgType.GameStateEvent, i = (int)e });
    }

    void DeserializeGameStateEvent(NetworkReaderMessage netMsg)
    {
        IntMessage intMsg = netMsg.ReadMessage<IntMessage>();
        
        // The int is cast straight back to the enum, so both peers need the same Events numbering.
        GameState.Events e = (GameState.Events)intMsg.i;
        
        Debug.Log("firing event " + e);
        
        // Looks up the activation function the game state maps to this event and invokes it at
        // once.
        gameState.GetActivationFunctionForEvent(e)();
    }

    public virtual void CmdClientReadyToStart()
    {
        bufferedClient.Send(new SignalMessage() { messageType = PoolMsgType.ClientReadyToStart });
    }

    void DeserializeClientReadyToStart(NetworkReaderMessage netMsg)
    {
        // Marks the peer as ready. PossiblyStartGame decides whether the game can begin.
        gameClient.clientReadyToStart = true;
        gameClient.PossiblyStartGame();
    }

    public virtual void RpcGameEnded(bool serverWon)
    {
        bufferedClient.Send(new BoolMessage() { messageType = PoolMsgType.GameEnded, b = serverWon });
    }

    void DeserializeGameEnded(NetworkReaderMessage netMsg)
    {
        BoolMessage boolMsg = netMsg.ReadMessage<BoolMessage>();

        SetWinnerIndex(boolMsg.b);

        gameState.GameEnded(boolMsg.b);
    }

    public virtual void SetWinnerIndex(bool serverWon)
    {
        if (serverWon)
            replay.current.outcome.winningPlayerIndex = 0;
        else
            replay.current.outcome.winningPlayerIndex = 1;
    }

    public void CmdForfeit()
    {
        // The forfeiting client loses, so the server player (0) is recorded as winner before the
        // message goes out.
        replay.current.outcome.winningPlayerIndex = 0;

        bufferedClient.Send(new SignalMessage() { messageType = PoolMsgType.ClientForfeit });
    }

    void DeserializeClientForfeit(NetworkReaderMessage netMsg)
    {
        replay.current.outcome.winningPlayerIndex = 0;
        AnalyticsPool.Event(AnalyticsEvents.MatchEndedForfeitAccepted);
        gameState.GameEnded(VictoryState.ServerWon);
    }

    public void RpcForfeit()
    {
        // Mirror of CmdForfeit: the server forfeits, so the client player (1) wins. The analytics
        // event fires here on the sending side, while a client forfeit fires it on receipt.
        replay.current.outcome.winningPlayerIndex = 1;
        AnalyticsPool.Event(AnalyticsEvents.MatchEndedForfeitAccepted);
        bufferedClient.Send(new SignalMessage() { messageType = PoolMsgType.ServerForfeit });
    }

    void DeserializeServerForfeit(NetworkReaderMessage netMsg)
    {
        replay.current.outcome.winningPlayerIndex = 1;
        gameState.GameEnded(VictoryState.ClientWon);
    }
}
