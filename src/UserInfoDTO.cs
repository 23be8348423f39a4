/// <summary>
/// Account details the server returns for the signed-in player, including Facebook linkage.
/// </summary>
public class UserInfoDTO
{
    public string userId;
    public string Nickname;
    public bool facebookConnected;
}
