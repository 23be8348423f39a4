/// <summary>
/// Message types of payload-free signals; kept clear of the PoolMsgType values and of the server's
/// timeout message (1001).
/// </summary>
public enum SignalType : short
{
    ServerBroadcastedMatch = 1000
}
