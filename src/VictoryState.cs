/// <summary>
/// How a match ended: which side won, or that it was canceled.
/// </summary>
public enum VictoryState
{
    ServerWon,
    ClientWon,
    MatchCanceled
}
