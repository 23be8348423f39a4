/// <summary>
/// Message channel of a match: handlers per message type, and sending over the reliable and the
/// unreliable route.
/// </summary>
public interface IBufferedClient
{
    void RegisterHandler(short msgType, BufferedClient.NetworkReaderMessageDelegate handler);
    void Send(MessageTyped msg);
    void SendUnreliable(MessageTyped msg);
    /// <summary>
    /// Returns the host id.
    /// </summary>
    int SetupHost(bool server);
    void Disconnect();
    void DisconnectNetworkHost();
}
