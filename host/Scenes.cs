using IceEngine;
using UnityEngine;

/// <summary>
/// What the game's scene and prefab files would hold: the persistent root object and each screen or
/// popup the game asks for by name, built in code when ScreenManager loads it.
/// </summary>
public static class Scenes
{
    public static void Register()
    {
        Resources.RegisterPrefab("SplashScene", Splash);
        Resources.RegisterPrefab("MainMenuScene", MainMenu);
        Resources.RegisterPrefab("OfflineScene", Offline);
        Resources.RegisterPrefab("PlayFriendsScene", PlayFriends);
        Resources.RegisterPrefab("FriendLine", () => Line("FriendLine", ""));
        Resources.RegisterPrefab("NoFriendsLine", () => Line("NoFriendsLine", "No friends to challenge yet"));
        Resources.RegisterPrefab("IngameScene", MatchScreen.Build);
        MatchScreen.DefineLayers();
        Popups.Register();
        OnlineScreens.Register();
        SettingsScreens.Register();
        ServiceScreens.Register();
    }

    /// <summary>
    /// The first scene's persistent object, the one ScreenManager.Instance.gameObject is. It wakes once
    /// SoundManager's inspector field holds the music, as a loaded scene's scripts find theirs set.
    /// </summary>
    public static GameObject CreateRoot()
    {
        var root = new GameObject("Root");
        root.SetActive(false);
        root.AddComponent<TranslateLoader>();
        root.AddComponent<ScreenManager>();
        root.AddComponent<SoundManager>().music = Resources.Load<AudioClip>("Sounds/Music");
        root.SetActive(true);
        root.AddComponent<SoundLoader>();
        root.AddComponent<PersistedSettings>();
        root.AddComponent<AuthenticatedHTTPs>();
        root.AddComponent<WELTADORServer>();
        root.AddComponent<AutoAuthenticator>();
        root.AddComponent<IAPLoadingStarter>();
        root.AddComponent<Game>();
        root.AddComponent<ResolutionChanger>();
        root.AddComponent<SteamChallengeListener>();
        return root;
    }

    static GameObject Splash()
    {
        var go = new GameObject("SplashScene");
        go.AddComponent<SplashScene>();
        Build.Clip(go, "Splash", 2f, (2f, "AnimationOver"));
        return go;
    }

    static GameObject Offline()
    {
        var go = new GameObject("OfflineScene");
        go.AddComponent<OfflineScene>().gameStateFromEditor = go.AddComponent<GameState>();
        Build.Child<OfflineStarter>(go, "Buttons");
        return go;
    }

    /// <summary>
    /// The challenge-a-friend screen: its list rebuilds itself from the friend line prefabs.
    /// </summary>
    static GameObject PlayFriends()
    {
        var go = new GameObject("PlayFriendsScene");
        var scene = go.AddComponent<ChallengeScene>();
        scene.gameStateFromEditor = go.AddComponent<GameState>();
        scene.content = Build.Child(go, "Content");
        scene.linePrefab = Resources.Load<GameObject>("FriendLine");
        scene.noFriendsPrefab = Resources.Load<GameObject>("NoFriendsLine");
        return go;
    }

    static GameObject Line(string name, string text)
    {
        var go = new GameObject(name);
        go.AddComponent<ChatLine>().text = Build.Text(go, "Text", text);
        return go;
    }

    static GameObject MainMenu()
    {
        var go = new GameObject("MainMenuScene");
        go.AddComponent<GameState>();
        go.AddComponent<MainMenuScene>();
        go.AddComponent<AnalyticsSceneLoaded>();
        ServiceScreens.AddToMainMenu(go);
        return go;
    }
}
