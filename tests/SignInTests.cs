using System;
using System.IO;
using System.Linq;
using IceEngine;
using UnityEngine;
using Xunit;

/// <summary>
/// Signing in through Authenticator, WELTADORServer and AuthenticatedHTTPs against the game server
/// stand-in: the first run registers, later runs log in with the stored account.
/// </summary>
public class SignInTests
{
    [Fact]
    public void FirstRunRegistersLaterRunsLogInWithTheStoredAccount()
    {
        string prefs = GameRunner.TempPrefs();
        int port = ServerProcess.FreePort();
        ServerProcess server = null;
        try
        {
            string user, password;
            using (var game = new GameRunner("http://127.0.0.1:" + port, prefs) { Paced = true })
            {
                // No server yet: the menu waits under the connecting popup.
                game.Frames(3);
                Assert.IsType<OkCancelPopup>(game.Top);
                Assert.Equal(Translate.String("#CONNECTING_POPUP_TITLE"), ((PopupScreen)game.Top).title.text);

                server = new ServerProcess(port);
                Assert.True(game.RunUntil(() => game.Top is MainMenuScene, 30));
                Assert.True(game.Logged("registering at http://127.0.0.1:" + port + "/api/account/register"));
                user = PlayerPrefs.GetString(Authenticator.GetUserNamePref());
                password = PlayerPrefs.GetString(Authenticator.GetPasswordPref());
                Assert.Equal(32, user.Length);

                // A minute on, the requests so far are reported by path.
                game.Paced = false;
                game.Frames(60);
                game.Paced = true;
                Assert.True(game.RunUntil(() => server.Get("stats", user, password).Contains("\"account/register\""), 10));
            }
            using (var game = new GameRunner(server.Url, prefs) { Paced = true })
            {
                Assert.True(game.RunUntil(() => game.Logged("Authenticated successfully"), 30));
                Assert.False(game.Logged("registering at"));
                Assert.Equal(user, PlayerPrefs.GetString(Authenticator.GetUserNamePref()));
                Assert.True(WELTADORServer.Instance.IsLoggedIn());
                Assert.NotNull(WELTADORServer.Instance.userInfo.Nickname);
            }
        }
        finally
        {
            server?.Dispose();
            File.Delete(prefs);
        }
    }

    /// <summary>
    /// A server that answers the ping and refuses every account: a failed registration is tried again
    /// when the menu next needs the server; a refused login is tried again after a wait.
    /// </summary>
    [Fact]
    public void RefusedSignInIsReportedAndTriedAgainLater()
    {
        string prefs = GameRunner.TempPrefs();
        int port = ServerProcess.FreePort();
        try
        {
            using (AuthenticatedHTTPsTests.Serve(port, "/api/ping", "pong", 400))
            {
                using (var game = new GameRunner("http://127.0.0.1:" + port, prefs) { Paced = true })
                {
                    Assert.True(game.RunUntil(() => game.Logged("Registration failed"), 10));
                    game.Do("press CancelButtonHandler");
                    game.Do("press OnPlayOffline");
                    game.Do("back");
                    Assert.True(game.RunUntil(() => game.Log.Count(l => l.StartsWith("registering at")) == 2, 10));
                }
                using (var game = new GameRunner("http://127.0.0.1:" + port, prefs) { Paced = true })
                {
                    PlayerPrefs.SetString(Authenticator.GetUserNamePref(), "player");
                    PlayerPrefs.SetString(Authenticator.GetPasswordPref(), "forgotten");
                    Assert.True(game.RunUntil(() => game.Logged("Login failed, trying again"), 10));
                    game.Frames(2);
                    Assert.Equal(1, game.Log.Count(l => l.StartsWith("logging in to")));
                    Assert.False(game.Logged("registering at"));
                }
            }
        }
        finally
        {
            File.Delete(prefs);
        }
    }
}
