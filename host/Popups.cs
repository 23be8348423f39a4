using IceEngine;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The popups the game pushes by name, as their prefabs would hold them.
/// </summary>
public static class Popups
{
    public static void Register()
    {
        Resources.RegisterPrefab("PopupWaitingNoAvatar", () => Build.Popup<OkCancelPopup>("PopupWaitingNoAvatar").gameObject);
        Resources.RegisterPrefab("PausePopup", () => Build.Plain<PausePopup>("PausePopup").gameObject);
        Resources.RegisterPrefab("GameOverScene", GameOver);
        Resources.RegisterPrefab("EnglishBallPopup", EnglishBall);
    }

    /// <summary>
    /// The result popup; its clip sends the credits sound cue and then switches to the own player.
    /// </summary>
    static GameObject GameOver()
    {
        var popup = Build.Plain<GameOverPopup>("GameOverScene");
        GameObject go = popup.gameObject;
        popup.replayButton = Build.Button(go, "PlayAgain", "Play again").GetComponentInParent<Button>();
        Build.Button(go, "MainMenu", "Main menu");
        Build.Button(go, "Shop", "Shop");
        popup.disableInLocalMultiplayer = new[] { Build.Text(go, "CreditsWon").gameObject };
        popup.winnerEffects = new[] { Build.Child<Image>(go, "WinnerEffects").gameObject };
        popup.disableInCanceledMatches = new[] { Build.Child<Image>(go, "Trophy").gameObject };
        Build.Child<MiddlePointFlipper>(go, "MiddlePoint");
        Build.Clip(go, "Show", 2f, (1f, "OnCreditsArriving"), (1.5f, "OnSwitchingToOwnPlayer"));
        return go;
    }

    /// <summary>
    /// The cue ball drawn large at the origin: the circle marks where the cue strikes, within the
    /// limit marker's distance (1.5 world units).
    /// </summary>
    static GameObject EnglishBall()
    {
        var popup = Build.Plain<EnglishBallPopup>("EnglishBallPopup");
        popup.aimingCircle = Build.Child<Image>(popup.gameObject, "AimingCircle");
        popup.limit = Build.Child<RectTransform>(popup.gameObject, "Limit");
        popup.limit.position = new Vector3(1.5f, 0, 0);
        return popup.gameObject;
    }
}
