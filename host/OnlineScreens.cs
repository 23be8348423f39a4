using IceEngine;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The online lobby and the popups of an online match, as their scene and prefab files would hold
/// them.
/// </summary>
public static class OnlineScreens
{
    public static void Register()
    {
        Resources.RegisterPrefab("VersusScene", Versus);
        Resources.RegisterPrefab("PopupMatchMaking", MatchMaking);
        Resources.RegisterPrefab("PopupAssistance", () => Build.Popup<OkCancelPopup>("PopupAssistance").gameObject.AddComponent<PopupAssistance>().gameObject);
        foreach (string name in new[] { "PopupMessageWithAvatar", "PopupReconnectingToMatch" })
        {
            string popup = name;
            Resources.RegisterPrefab(popup, () => Build.Popup<OkCancelPopup>(popup).gameObject);
        }
        Resources.RegisterPrefab("PopupWELTADORConnectionProblem", ConnectionProblem);
        Resources.RegisterPrefab("PopupEvents", () => Build.Popup<OkCancelPopup>("PopupEvents").gameObject);
    }

    static GameObject Versus()
    {
        var go = new GameObject("VersusScene");
        go.AddComponent<VersusScene>().gameStateFromEditor = go.AddComponent<GameState>();
        return go;
    }

    /// <summary>
    /// A plain popup whose OK closes it confirmed (the reporter then forfeits) and Cancel not.
    /// </summary>
    static GameObject ConnectionProblem()
    {
        PopupScreen popup = Build.Plain<PopupScreen>("PopupWELTADORConnectionProblem");
        Build.Button(popup.gameObject, "Ok", "OK").GetComponentInParent<Button>().onClick.AddListener(() => popup.ClosePopup(true));
        Build.Button(popup.gameObject, "Cancel", "Cancel").GetComponentInParent<Button>().onClick.AddListener(() => popup.ClosePopup(false));
        return popup.gameObject;
    }

    /// <summary>
    /// Searching until the match connects; its closing clip then ends with AnimationFinished.
    /// </summary>
    static GameObject MatchMaking()
    {
        GameObject go = Build.Plain<MatchMakingPopup>("PopupMatchMaking").gameObject;
        var animator = go.AddComponent<Animator>();
        animator.AddState("Searching", 0f);
        animator.AddState("Connected", 1f, null, (1f, "AnimationFinished"));
        animator.AddTransition("Searching", "MatchConnected", "Connected");
        return go;
    }
}
