/// <summary>
/// The match's messages between the two sides: Rpc* go from the server side to the client, Cmd*
/// from the client to the server.
/// </summary>
public interface IPlayer
{
    void RpcFireEventOnClient(GameState.Events e);
    void CmdClientReadyToStart();
    void CmdForfeit();
    void RpcForfeit();
    void RpcGameEnded(bool serverWon);
}
