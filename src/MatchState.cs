/// <summary>
/// State of a match as the game server keeps it; sent as its number.
/// </summary>
public enum MatchState
{
    Created,
    WaitingOpponent,
    OpponentConnecting,
    ActivelyPlaying,
    FinishedSuccessfully,
    FinishedByAutomata,
    MasterForfeited,
    ClientForfeited,
    Unfinished,
    CanceledBeforeStarting,
    InternalError,
    ChallengeAccepted
}
