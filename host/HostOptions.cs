using UnityEngine;

/// <summary>
/// The host's command line: which PlayerPrefs file keeps this player's data, the game server's address
/// (stored as the CloudHost pref the game reads), pacing and the developer's debug keys.
/// </summary>
public class HostOptions
{
    public const string Usage = "usage: Host [--prefs FILE] [--server URL (default http://127.0.0.1:5080)] [--unpaced] [--debug-keys] [--steam-friends NAME,NAME...] [--facebook USERID,TOKEN] [--google-play NAME]";

    public string PrefsFile = "player.prefs";
    public string Server = "http://127.0.0.1:5080";
    public bool Unpaced;
    public bool DebugKeys;
    public string[] SteamFriends = new string[0];
    public string[] Facebook;
    public string GooglePlayName;

    public static HostOptions Parse(string[] args)
    {
        var options = new HostOptions();
        for (int i = 0; i < args.Length; i++)
        {
            string value = i + 1 < args.Length ? args[i + 1] : null;
            switch (args[i])
            {
                case "--unpaced": options.Unpaced = true; continue;
                case "--debug-keys": options.DebugKeys = true; continue;
            }
            if (value == null)
                return null;
            switch (args[i++])
            {
                case "--prefs": options.PrefsFile = value; break;
                case "--server": options.Server = value; break;
                case "--steam-friends": options.SteamFriends = value.Split(','); break;
                case "--facebook": options.Facebook = value.Split(','); break;
                case "--google-play": options.GooglePlayName = value; break;
                default: return null;
            }
        }
        return options;
    }

    public void Apply()
    {
        Engine.Reset();
        PlayerPrefs.UseFile(PrefsFile);
        PlayerPrefs.SetString("CloudHost", Server);
        // The game server stand-in also plays the engine maker's matchmaker and relay service.
        UnityEngine.Networking.IRelay.Current = new UnityEngine.Networking.HttpRelay(Server);
        RuntimeConfiguration.debugKeysEnabled = DebugKeys;
        Steamworks.SteamFriends.SetFriends(SteamFriends);
        if (Facebook != null)
            FB.SetAccount(Facebook[0], Facebook.Length > 1 ? Facebook[1] : "");
        Social.SignedInUserName = GooglePlayName;
    }
}
