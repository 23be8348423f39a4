/// <summary>
/// A status number; which enum it holds depends on the call (MatchState, TurnSignaling,
/// LinkingStatus, TournamentRegisterStatus).
/// </summary>
public class StateDTO
{
    public int state;
}
