/// <summary>
/// The game server's answer to a match request. MatchId 0 means no partner yet; a negative MatchId is
/// an error code (-3 cannot afford the location, -2 wrong location).
/// </summary>
public class MatchStartInfoDTO
{
    public bool IsServer;
    public long MatchId;
    public string GameName;
    public string Password;
    public int ExperimentalVersion;
}
