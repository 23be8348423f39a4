/// <summary>
/// Steam achievements; only the type is used in this build.
/// </summary>
public enum SteamAchievements
{
}
