/// <summary>
/// The game server's answer to registering for a tournament or claiming its winnings.
/// </summary>
public enum TournamentRegisterStatus
{
    Success,
    NotFound,
    AlreadyRegistered,
    CannotAfford,
    NotClaimable
}
