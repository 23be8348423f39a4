/// <summary>
/// Message type numbers, written as the first short of every packet. The low values name link-level
/// events, several of which UNETClient passes to its notify callback with a null reader. Values
/// from 200 up are game messages. KeepAlive packets are counted in stats but dropped on receipt.
/// </summary>
public class PoolMsgType
{
    public const short RelayConnect = 1;
    public const short RelayDisconnect = 2;
    public const short RelayError = 3;
    public const short MatchConnectUNET = 4;
    public const short MatchDisconnect = 5;
    public const short MatchError = 6;
    public const short StaleConnection = 7;
    public const short MatchConnectWELTADOR = 8;

    public const short CueBallMove = 200;
    public const short AimingRotate = 201;
    public const short TurnRecording = 202;
    public const short FullPosSync = 203;
    public const short ChatMessage = 204;
    public const short GameStateReset = 205;
    public const short GameStateEvent = 206;
    public const short ClientReadyToStart = 207;
    public const short GameEnded = 211;
    public const short ClientForfeit = 212;
    public const short ServerForfeit = 213;

    public const short KeepAlive = 216;
}
