/*
 * Runs the game's tournament, shop, coin assistance, device linking, Facebook and Google Play
 * flows against a fresh game server process for each test. Each test builds its own server and a
 * temporary prefs file. The game is driven through GameRunner commands, while rivals and other
 * devices act through HTTP helpers on accounts made by NewAccount. Match reports a two-account
 * match straight to the server, and LoseDownTo uses it to bring an account down to a chosen credit
 * total. Static stubs such as FB and Social are reset in finally blocks, because later tests would
 * otherwise see them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using IceEngine;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// Tournament, shop, coin assistance, device linking, Facebook and Google Play, used from the host's
/// screens against the game server stand-in. Other players and other devices are accounts the test
/// drives straight through the server's routes.
/// </summary>
public class ServiceTests
{
    /// <summary>
    /// The player's total across all credit entries in the game's inventory, as the client
    /// currently sees it.
    /// </summary>
    static decimal Credits { get { return WELTADORServer.Instance.inventory.credits.Sum(c => c.amount); } }

    /// <summary>
    /// The game on a new prefs file, signed in to the server: with an account of the test's, or else
    /// one it registers; the file is deleted when the test ends.
    /// </summary>
    static GameRunner SignedIn(ServerProcess server, string prefs, (string user, string password)? account = null)
    {
        var game = new GameRunner(server.Url, prefs) { Paced = true };
        // The credentials are written into the prefs before the first frame runs, so the
        // authenticator signs in with them instead of registering.
        if (account != null)
        {
            PlayerPrefs.SetString(Authenticator.GetUserNamePref(), account.Value.user);
            PlayerPrefs.SetString(Authenticator.GetPasswordPref(), account.Value.password);
        }
        // Signed in alone is not enough; the main menu must also be on top before tests press
        // buttons.
        Assert.True(game.RunUntil(() => Authenticator.Instance.IsConnected && game.Top is MainMenuScene, 30));
        return game;
    }

    static (string user, string password) Stored()
    {
        return (PlayerPrefs.GetString(Authenticator.GetUserNamePref()), PlayerPrefs.GetString(Authenticator.GetPasswordPref()));
    }

    static (string user, string password) NewAccount(ServerProcess server)
    {
        // The "N" format gives 32 hex digits with no hyphens, so each test gets a distinct user
        // name.
        string user = Guid.NewGuid().ToString("N");
        using (var client = new HttpClient())
            client.PostAsync(server.Url + "/api/account/register", new FormUrlEncodedContent(
                new Dictionary<string, string> { ["Username"] = user, ["Password"] = "pw" })).Result.EnsureSuccessStatusCode();
        return (user, "pw");
    }

    static JsonElement Post(ServerProcess server, (string user, string password) account, string path)
    {
        return JsonDocument.Parse(server.Post(path, account.user, account.password)).RootElement;
    }

    static JsonElement Get(ServerProcess server, (string user, string password) account, string path)
    {
        return JsonDocument.Parse(server.Get(path, account.user, account.password)).RootElement;
    }

    /// <summary>
    /// A match of two accounts at a location (or, with their cards, in the tournament), reported
    /// straight to the match routes: the one asking first hosts.
    /// </summary>
    static void Match(ServerProcess server, (string, string) host, (string, string) client, bool hostWins, int location = 1, bool tournament = false)
    {
        // The card is the id of the account's first tournament card when tournament is set, and 0
        // otherwise.
        Func<(string, string), string> request = a => "match/request?location=" + location + "&card="
            + (tournament ? Get(server, a, "tournaments/cards")[0].GetProperty("id").GetInt64() : 0);
        // The host asks first and gets matchId 0 because no one is waiting yet. The client's
        // request then pairs them, and the host's second ask must return the same id.
        Assert.Equal(0, Post(server, host, request(host)).GetProperty("matchId").GetInt64());
        long id = Post(server, client, request(client)).GetProperty("matchId").GetInt64();
        Assert.Equal(id, Post(server, host, request(host)).GetProperty("matchId").GetInt64());
        // The client account reports the result; serverWon says whether the host won.
        Post(server, client, "match/" + id + "/result?serverWon=" + (hostWins ? "true" : "false"));
    }

    /// <summary>
    /// 500 to start; two lost matches at the 200 table and the rest at the 50 table.
    /// </summary>
    static void LoseDownTo(ServerProcess server, (string, string) player, decimal credits)
    {
        // Trace for a target of 50: 500, then 300 and 100 after the two 200 losses; the loop plays
        // once (100 to 50) and stops when left reaches 50. For a target of 0, the loop plays
        // twice.
        var rival = NewAccount(server);
        Match(server, player, rival, false, 2);
        Match(server, player, rival, false, 2);
        for (decimal left = 100; left > credits; left -= 50)
            Match(server, player, rival, false, 1);
    }

    [Fact]
    public void TournamentRegistrationPaysTheFeeResultsMoveTheCardAndWinningsAreClaimed()
    {
        string prefs = GameRunner.TempPrefs();
        try
        {
            using (var server = new ServerProcess())
            {
                // The account is made up front so that its credentials can be handed to SignedIn,
                // and later sign-ins reuse them from the prefs file.
                var player = NewAccount(server);
                (string, string) rival;
                using (var other = new HostProcess(server.Url))
                using (var game = SignedIn(server, prefs, player))
                {
                    game.Do("press PushScene TournamentScene");
                    var scene = (TournamentScene)game.Top;
                    Assert.True(game.RunUntil(() => scene.registerButton.activeSelf, 5));
                    // The fee shown is 100, and registering takes the credits from 500 to 400.
                    Assert.Equal("100", scene.entryFeeText.text);
                    game.Do("press OnRegister");
                    Assert.True(game.RunUntil(() => scene.playButton.activeSelf && game.Top == scene, 10));
                    Assert.Equal(400, Credits);
                    Assert.True(game.Logged("Wins: 0 losses 0"));
                    Assert.False(scene.registerButton.activeSelf);

                    // A tournament match against another player, who registers, plays and forfeits.
                    Assert.True(other.WaitFor("Authenticated successfully") >= 0, other.Output);
                    // The other game registers, waits, and presses play so that the two players
                    // are paired for one tournament match. Its forfeit then gives this player the
                    // first win.
                    other.Send("press PushScene TournamentScene", "wait 2", "press OnRegister", "wait 3", "press OnPlay");
                    game.Do("press OnPlay");
                    Assert.True(game.RunUntil(() => game.Logged("Analytics event: MatchStarted") && other.Output.Contains("Analytics event: MatchStarted"), 60), other.Output);
                    other.Send("back", "press OnForfeit");
                    Assert.True(game.RunUntil(() => game.Top is GameOverPopup, 60), other.Output);
                    // The rival's account is read from the other game after the session, so the
                    // server-side matches below use the same opponent.
                    rival = other.Account();
                }

                // Two more tournament matches against the same rival, both won.
                for (int i = 0; i < 2; i++)
                    Match(server, player, rival, true, tournament: true);

                // No account is passed here, so the game signs in with the credentials the first
                // session left in the same prefs file.
                using (var game = SignedIn(server, prefs))
                {
                    game.Do("press PushScene TournamentScene");
                    var scene = (TournamentScene)game.Top;
                    Assert.True(game.RunUntil(() => scene.claimRewardButton.activeSelf, 5));
                    Assert.True(game.Logged("Wins: 3 losses 0"));
                    // After three wins the field shows 300. Claiming it takes credits from 400 to
                    // 700, and the register button comes back for a new entry.
                    Assert.Equal("300", scene.entryFeeText.text);
                    game.Do("press OnClaimWinnings");
                    Assert.True(game.RunUntil(() => game.Top.name == "PopupClaimReward", 10));
                    Assert.Equal("300", ((PopupScreen)game.Top).content.text);
                    Assert.Equal(700, Credits);
                    Assert.True(scene.registerButton.activeSelf);
                    game.Do("press OkButtonHandler");
                    game.Do("back");
                    Assert.True(game.Logged("Challenge EarnRewardCredits: 300 (+300)"));
                    Assert.True(game.Logged("Challenge FinishTournaments: 1 (+1)"));
                }
            }
        }
        finally
        {
            File.Delete(prefs);
        }
    }

    [Fact]
    public void TournamentRegistrationIsRefusedWithoutTheFee()
    {
        string prefs = GameRunner.TempPrefs();
        try
        {
            using (var server = new ServerProcess())
            {
                var player = NewAccount(server);
                // At 50 credits the player cannot cover the 100 fee.
                LoseDownTo(server, player, 50);
                using (var game = SignedIn(server, prefs, player))
                {
                    game.Do("press PushScene TournamentScene");
                    var scene = (TournamentScene)game.Top;
                    Assert.True(game.RunUntil(() => scene.registerButton.activeSelf, 5));
                    Assert.False(scene.registerButton.GetComponent<Button>().interactable);
                    // Runs a few frames to confirm nothing pushed a scene, no credits were charged
                    // and no card was made on the server.
                    game.Frames(0.1f);
                    Assert.Same(scene, game.Top);
                    Assert.Equal(50, Credits);
                    Assert.Equal(0, Get(server, player, "tournaments/cards").GetArrayLength());
                }
            }
        }
        finally
        {
            File.Delete(prefs);
        }
    }

    [Fact]
    public void ShopShowsTheCatalogueWithStorePricesAndSyncsActivationsOnLeaving()
    {
        string prefs = GameRunner.TempPrefs();
        try
        {
            using (var server = new ServerProcess())
            using (var game = SignedIn(server, prefs))
            {
                game.Do("press PushScene ShopScene");
                // Reads every Text under an object named "Catalogue" as "name text", so both the
                // product ids and the prices shown are checked.
                Func<string[]> catalogue = () => Object.FindObjectsOfType<Text>().Where(t => t.transform.parent.name == "Catalogue")
                    .Select(t => t.name + " " + t.text).ToArray();
                Assert.True(game.RunUntil(() => catalogue().Length > 0, 5));
                Assert.Equal(new[] { "coins_small $0.99", "coins_large $4.99", "cue_gold $2.99" }, catalogue());

                var http = ScreenManager.Instance.GetComponent<AuthenticatedHTTPs>();
                // The return is discarded here. The wait below joins what each later call returns
                // until the wallet route appears, then looks for the POST to items/active among
                // those entries.
                http.GetActivityLog();
                game.Do("back");
                string log = "";
                Assert.True(game.RunUntil(() => (log += http.GetActivityLog()).Contains("/api/wallet"), 5));
                // Entries are tab-separated: method, full URL, then further fields.
                Assert.Contains("Post\t" + server.Url + "/api/items/active\t", log);
            }
        }
        finally
        {
            File.Delete(prefs);
        }
    }

    [Fact]
    public void CoinAssistanceArrivesAfterItsWaitAndIsWelcomedOnce()
    {
        string prefs = GameRunner.TempPrefs();
        try
        {
            // The countdown check below expects the wait set by this argument to be five seconds
            // or less.
            using (var server = new ServerProcess("5"))
            {
                var player = NewAccount(server);
                // A player at zero credits gets the assistance popup instead of an online match.
                LoseDownTo(server, player, 0);
                using (var game = SignedIn(server, prefs, player))
                {
                    game.Do("press OnPlayOnline");
                    var popup = (PopupScreen)game.Top;
                    Assert.Equal("PopupAssistance", popup.name);
                    // The popup's last line is a countdown of one to five seconds.
                    Assert.Matches("\n00:00:0[1-5]$", popup.content.text);
                    game.Do("press OkButtonHandler");
                    Assert.IsType<MainMenuScene>(game.Top);
                    Assert.True(Get(server, player, "assistance").GetProperty("isComing").GetBoolean());

                    // The welcome back popup must appear on its own after the wait, with the 100
                    // credits already in the wallet.
                    Assert.True(game.RunUntil(() => game.Top is PurchaseConfirmPopup, 15));
                    Assert.Equal("PopupWelcomeBack", game.Top.name);
                    Assert.Equal("100", ((PurchaseConfirmPopup)game.Top).costText.text);
                    Assert.Equal(100, Credits);
                    game.Do("press OkButtonHandler");
                    // Once it is dismissed, it must not come back within a second.
                    Assert.False(game.RunUntil(() => game.Top is PurchaseConfirmPopup, 1));
                }
            }
        }
        finally
        {
            File.Delete(prefs);
        }
    }

    /// <summary>
    /// Opens the link devices dialog, enters the code and returns the dialog's answer.
    /// </summary>
    static string EnterCode(GameRunner game, string code)
    {
        game.Do("press PushPopup PopupLinkDevices");
        var link = Object.FindObjectOfType<LinkDevices>();
        game.Do("press OnInputCode");
        // Half a second of frames lets the input field open before the code is typed.
        game.Frames(0.5f);
        game.Do("type " + code);
        game.Do("click Confirm");
        // The OK button becoming interactable marks the moment the server's answer is shown.
        Assert.True(game.RunUntil(() => link.buttonOk.interactable, 5));
        string answer = link.infoText.text;
        game.Do("click Ok");
        return answer;
    }

    [Fact]
    public void LinkingWithAFreshCodeJoinsTheAccountsWhileUsedAndExpiredCodesFail()
    {
        string prefs = GameRunner.TempPrefs();
        try
        {
            // The test treats the second argument as the code lifetime in seconds: it waits past
            // 10.5 seconds from making the first code before expecting it to be expired.
            using (var server = new ServerProcess("60", "10"))
            using (var game = SignedIn(server, prefs))
            {
                // Codes are uppercased for typing; the same code is lowercased where the test
                // posts it straight to the server.
                string expired = Post(server, NewAccount(server), "link/code").GetProperty("code").GetString().ToUpper();
                // Started just after the expired code is made, so Elapsed is at least that code's
                // age.
                var made = System.Diagnostics.Stopwatch.StartNew();
                var first = NewAccount(server);
                string code = Post(server, first, "link/code").GetProperty("code").GetString().ToUpper();
                Assert.Equal(Translate.String("#DEVICE_LINK_CONTENT_LINKING_SUCCESS"), EnterCode(game, code));
                // Linking switches this device to the first account, both in the game's user info
                // and for the credentials in its prefs.
                Assert.Equal(first.user, WELTADORServer.Instance.userInfo.userId);
                Assert.Equal(first.user, Get(server, Stored(), "user").GetProperty("userId").GetString());
                // A code that has already been used must fail.
                Assert.Equal(Translate.String("#DEVICE_LINK_CONTENT_LINKING_FAILED"), EnterCode(game, code));

                // The result is not asserted; this only lets time pass until the first code is
                // older than 10.5 seconds.
                game.RunUntil(() => made.Elapsed.TotalSeconds > 10.5, 11);
                Assert.Equal(Translate.String("#DEVICE_LINK_CONTENT_LINKING_CODE_EXPIRED"), EnterCode(game, expired));
                Assert.Equal(first.user, WELTADORServer.Instance.userInfo.userId);

                // This device makes a code and waits; another device enters it.
                game.Do("press PushPopup PopupLinkDevices");
                var link = Object.FindObjectOfType<LinkDevices>();
                game.Do("press OnCreateCode");
                // A six-character code shows that the server has created it.
                Assert.True(game.RunUntil(() => link.showCodeText.text.Length == 6, 5));
                var other = NewAccount(server);
                // The other account enters the displayed code. Because this device is already on
                // the first account, the other account ends up on the first account as well.
                Assert.Equal((int)LinkingStatus.Success, Post(server, other, "link/code/" + link.showCodeText.text.ToLower()).GetProperty("state").GetInt32());
                Assert.True(game.RunUntil(() => link.buttonOk.interactable, 8));
                Assert.Equal(Translate.String("#DEVICE_LINK_CONTENT_LINKING_SUCCESS"), link.infoText.text);
                Assert.Equal(first.user, Get(server, other, "user").GetProperty("userId").GetString());
            }
        }
        finally
        {
            File.Delete(prefs);
        }
    }

    [Fact]
    public void FacebookConnectAwardsCreditsOnce()
    {
        string prefs = GameRunner.TempPrefs();
        // The stubbed Facebook id is unique for each run, and the finally block clears it so other
        // tests see no account.
        FB.SetAccount("fb-" + Guid.NewGuid().ToString("N"), "token");
        try
        {
            using (var server = new ServerProcess())
            using (var game = SignedIn(server, prefs))
            {
                FacebookButton button = null;
                Assert.True(game.RunUntil(() => (button = Object.FindObjectOfType<FacebookButton>()) != null, 5));
                game.Do("press OnConnectFacebook");
                // 1500 is the 500 a new account starts with plus the award, and the connect button
                // hides once the account is connected.
                Assert.True(game.RunUntil(() => Credits == 1500 && !button.gameObject.activeSelf, 5));
                Assert.Equal("Connecting to Facebook succeeded! Credits awarded!", ((PopupScreen)game.Top).content.text);
                Assert.True(WELTADORServer.Instance.userInfo.facebookConnected);
                game.Do("press OkButtonHandler");

                game.Do("press PushPopup PopupFacebookConnection");
                game.Frames(1.5f);
                // Opening the connection popup again finds the existing login, and the credits
                // stay at 1500 on both the client and the server.
                Assert.True(game.Logged("Already logged in to FB"));
                Assert.Equal(1500, Credits);
                Assert.Contains("1500", server.Get("wallet", Stored().user, Stored().password));
            }
        }
        finally
        {
            FB.SetAccount(null, null);
            File.Delete(prefs);
        }
    }

    [Fact]
    public void GooglePlayNameBecomesTheNickname()
    {
        string prefs = GameRunner.TempPrefs();
        // A static stub of the Google Play user name, cleared in finally.
        Social.SignedInUserName = "Jane Player";
        try
        {
            using (var server = new ServerProcess())
            using (var game = SignedIn(server, prefs))
            {
                Assert.NotEqual("Jane Player", WELTADORServer.Instance.userInfo.Nickname);
                game.Do("press PushScene DevScene");
                game.Do("press OnActivateGooglePlay");
                Assert.True(game.RunUntil(() => WELTADORServer.Instance.userInfo.Nickname == "Jane Player", 5));
                Assert.Equal("Jane Player", Get(server, Stored(), "user").GetProperty("nickname").GetString());
            }
        }
        finally
        {
            Social.SignedInUserName = null;
            File.Delete(prefs);
        }
    }
}
