/// <summary>
/// The game server's answer to a sent turn or to a timeout request.
/// </summary>
public enum TurnSignaling
{
    ReplayAccepted,
    ReplayRejected,
    TimeoutAccepted,
    TimeoutRejected
}
