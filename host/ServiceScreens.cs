using System;
using System.Collections.Generic;
using System.Linq;
using IceEngine;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// The tournament, the shop, device linking, Facebook and coin assistance as their scene and prefab
/// files would hold them, the main menu's parts for them, and the console's view of what these
/// show: their texts, buttons and animator states, the wallet and the player, printed when they
/// change.
/// </summary>
public static class ServiceScreens
{
    /// <summary>The stand-in server's tournament: a card ends at 3 wins or 3 losses.</summary>
    const int maxWins = 3, maxLosses = 3;
    static readonly string[] watched = { "MainMenuScene", "TournamentScene", "ShopScene", "PopupLinkDevices", "PopupFacebookConnection", "PopupWelcomeBack" };
    static readonly Dictionary<string, string> shown = new Dictionary<string, string>();
    /// <summary>
    /// Screens seen at a frame's end: a screen's parts are shown from its second frame on, once its
    /// scripts have started.
    /// </summary>
    static readonly HashSet<int> started = new HashSet<int>();

    public static void Register()
    {
        Resources.RegisterPrefab("TournamentScene", Tournament);
        Resources.RegisterPrefab("ShopScene", Shop);
        Resources.RegisterPrefab("LoadingPopup", () => Build.Plain<LoadingPopup>("LoadingPopup").gameObject);
        Resources.RegisterPrefab("PopupClaimReward", () => Build.Popup<OkCancelPopup>("PopupClaimReward").gameObject);
        Resources.RegisterPrefab("PopupWelcomeBack", WelcomeBack);
        Resources.RegisterPrefab("PopupFacebookConnection", () => Build.Popup<FacebookConnectionPopup>("PopupFacebookConnection").gameObject);
        Resources.RegisterPrefab("PopupLinkDevices", LinkDevicesPopup);
    }

    /// <summary>
    /// The main menu's Facebook button, welcome-back checker, video ad amount and server name.
    /// </summary>
    public static void AddToMainMenu(GameObject menu)
    {
        var facebook = Button(menu, "FacebookButton", "Connect Facebook", null).gameObject.AddComponent<FacebookButton>();
        facebook.gameState = menu.GetComponent<GameState>();
        facebook.GetComponent<Button>().onClick.AddListener(facebook.OnConnectFacebook);
        menu.AddComponent<AssistanceChecker>();
        Build.Text(menu, "VideoAdAmount").gameObject.AddComponent<VideoAdAmountSetter>();
        Build.Text(menu, "ServerName").gameObject.AddComponent<ServerName>();
    }

    static Button Button(GameObject parent, string name, string label, UnityAction onClick)
    {
        var button = Build.Button(parent, name, label).GetComponentInParent<Button>();
        if (onClick != null)
            button.onClick.AddListener(onClick);
        return button;
    }

    /// <summary>
    /// An animator whose triggers each lead, from any state, to the state of the same name; the
    /// first name is the default state.
    /// </summary>
    static Animator Triggered(GameObject go, params string[] states)
    {
        var animator = go.AddComponent<Animator>();
        foreach (string state in states)
        {
            animator.AddState(state, 0f);
            animator.AddTransition("Any", state, state);
        }
        return animator;
    }

    /// <summary>
    /// The tournament: register, play and claim buttons, the progress of wins, one icon per loss,
    /// the entry fee (or reward) and the number of players in the tournament.
    /// </summary>
    static GameObject Tournament()
    {
        var go = new GameObject("TournamentScene");
        var gameState = go.AddComponent<GameState>();
        var scene = go.AddComponent<TournamentScene>();
        scene.gameState = gameState;
        scene.registerButton = Button(go, "Register", "Register", scene.OnRegister).gameObject;
        scene.playButton = Button(go, "Play", "Play", scene.OnPlay).gameObject;
        scene.claimRewardButton = Button(go, "ClaimReward", "Claim reward", scene.OnClaimWinnings).gameObject;
        var wins = Enumerable.Range(0, maxWins + 1);
        scene.progressAC = Triggered(Build.Child(go, "Progress"),
            new[] { "NotStarted" }.Concat(wins.Select(w => "Win" + w + "Static")).Concat(wins.Skip(1).Select(w => "Win" + w)).ToArray());
        scene.losses = Enumerable.Range(1, maxLosses).Select(i =>
        {
            var loss = Build.Child(go, "Loss" + i);
            Triggered(loss, "Hide", "Visible", "Appear");
            return loss;
        }).ToArray();
        var fee = Build.Child(go, "EntryFee");
        scene.entryFeeAC = Triggered(fee, "Due", "Pay");
        scene.entryFeeTitle = Build.Text(fee, "Title");
        scene.entryFeeText = Build.Text(fee, "Amount");
        scene.playerAmountText = Build.Text(go, "Players");
        return go;
    }

    /// <summary>
    /// The shop's sections open once signed in; the credit packs tab opens once the store has
    /// priced the catalogue, one line per product.
    /// </summary>
    static GameObject Shop()
    {
        var go = new GameObject("ShopScene");
        go.AddComponent<ShopScene>().gameStateFromEditor = go.AddComponent<GameState>();
        var tabs = Build.Child<TabBar>(go, "Tabs");
        tabs.gameObject.AddComponent<TabBarAuthenticator>();
        var credits = Build.Child(tabs.gameObject, "Credits");
        Build.Child(tabs.gameObject, "Items");
        var packs = Build.Child<TabBar>(credits, "Packs");
        packs.gameObject.AddComponent<TabBarIapLoader>();
        var catalogue = Build.Child(packs.gameObject, "Catalogue");
        catalogue.AddComponent<CatalogueList>();
        catalogue.SetActive(false);
        return go;
    }

    class CatalogueList : MonoBehaviour
    {
        void Start()
        {
            IapDataLoader.Instance.RunWhenConnected(() =>
            {
                if (this == null)
                    return;
                foreach (IAPDTO product in IapDataLoader.Instance.data)
                    Build.Text(gameObject, product.id, product.formattedCost);
            });
        }
    }

    static GameObject WelcomeBack()
    {
        var popup = Build.Popup<PurchaseConfirmPopup>("PopupWelcomeBack");
        popup.creditIcon = Build.Child<Image>(popup.gameObject, "CreditIcon");
        popup.costText = Build.Text(popup.gameObject, "Cost");
        return popup.gameObject;
    }

    /// <summary>
    /// The link devices dialog, a popup the menu's button opens: create a code and wait, or enter
    /// the other device's code. The input's clip focuses the field once it is on screen.
    /// </summary>
    static GameObject LinkDevicesPopup()
    {
        var popup = Build.Popup<OkCancelPopup>("PopupLinkDevices");
        GameObject go = popup.gameObject;
        var animator = Triggered(go, "Choose", "CreatePressed", "ShowCode", "CodeConfirmed", "EmptyContent");
        animator.AddState("Input", 0.25f, null, (0.25f, "OnCodeinputShowingOnScreen"));
        animator.AddTransition("Any", "InputPressed", "Input");
        var link = go.AddComponent<LinkDevices>();
        popup.title.text = "Link devices";
        link.infoText = popup.content;
        link.buttonOk = popup.OkText.GetComponentInParent<Button>();
        link.buttonOk.onClick.AddListener(popup.OkButtonHandler);
        link.buttonCancel = popup.CancelText.GetComponentInParent<Button>();
        link.buttonCancel.onClick.AddListener(popup.CancelButtonHandler);
        Button(go, "CreateCode", "Create a code", link.OnCreateCode);
        Button(go, "InputCode", "Enter a code", link.OnInputCode);
        link.showCodeText = Build.Text(go, "Code");
        link.codeInputField = Build.Child<InputField>(go, "CodeInput");
        link.codeInputField.onValueChanged.AddListener(text => link.OnCodeValueChanged());
        link.linkConfirmButton = Button(go, "Confirm", "Link", link.OnConfirmCode);
        link.linkConfirmButton.interactable = false;
        return go;
    }

    /// <summary>
    /// Called after every frame: prints the player, the wallet and the parts of these screens that
    /// changed since the last call.
    /// </summary>
    public static void ShowChanges()
    {
        WELTADORServer server = Object.FindObjectOfType<WELTADORServer>();
        if (server != null && server.IsLoggedIn())
        {
            UserInfoDTO user = server.userInfo;
            Print("player", "[player] ", user.Nickname + " (account " + user.userId + (user.facebookConnected ? ", Facebook connected)" : ")"));
            Print("wallet", "[wallet] credits: ", CreditFormatter.Format(server.inventory.credits.Sum(c => c.amount)));
        }
        foreach (GameScreen screen in Object.FindObjectsOfType<GameScreen>().Where(s => watched.Contains(s.name) && !started.Add(s.GetHashCode())))
            foreach (Transform part in screen.GetComponentsInChildren<Transform>(true))
                Print(screen.GetHashCode() + part.name, "[" + screen.name + "] " + part.name + ": ", State(part.gameObject));
    }

    /// <summary>
    /// A button is shown, disabled or hidden (its label is its name); a text shows its text, an
    /// animator its state, an input field what was typed.
    /// </summary>
    static string State(GameObject part)
    {
        Button button = part.GetComponent<Button>();
        if (button != null)
            return !part.activeInHierarchy ? "hidden" : button.interactable ? "shown" : "disabled";
        if (part.GetComponent<Text>() != null && (part.transform.parent == null || part.transform.parent.GetComponent<Button>() == null))
            return part.GetComponent<Text>().text;
        if (part.GetComponent<Animator>() != null)
            return part.GetComponent<Animator>().currentState;
        if (part.GetComponent<InputField>() != null)
            return part.GetComponent<InputField>().text;
        return null;
    }

    static void Print(string key, string label, string value)
    {
        string last;
        if (value == null || (shown.TryGetValue(key, out last) ? last == value : value == ""))
            return;
        shown[key] = value;
        Console.WriteLine(label + value);
    }
}
