using System.Linq;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Challenging a friend: the friends list, and a challenge accepted on both sides starting one match.
/// </summary>
public class ChallengeTests
{
    static string[] FriendsListed(params string[] friends)
    {
        using (var game = new GameRunner())
        {
            Steamworks.SteamFriends.SetFriends(friends);
            game.Frames(2.5f);
            // No game server: the player closes the Connecting popup.
            game.Do("press CancelButtonHandler");
            game.Do("press OnChallengeFriend");
            var scene = Assert.IsType<ChallengeScene>(game.Top);
            // The list is rebuilt every three seconds without doubling.
            game.Frames(3.5f);
            return scene.content.GetComponentsInChildren<Text>().Select(t => t.text).ToArray();
        }
    }

    [Fact]
    public void ChallengeScreenListsTheFriendsOrSaysThereAreNone()
    {
        Assert.Equal(new[] { "Anna", "Bob" }, FriendsListed("Anna", "Bob"));
        Assert.Equal(new[] { "No friends to challenge yet" }, FriendsListed());
    }

    /// <summary>
    /// The first line from the given one on that contains the text; all the output if none comes.
    /// </summary>
    static string Line(HostProcess player, string text, int from = 0)
    {
        int i = player.WaitFor(text, from);
        return i < 0 ? player.Output : player.Output.Split('\n')[i];
    }

    [Fact]
    public void AcceptedChallengeBringsBothPlayersIntoTheSameMatch()
    {
        using (var server = new ServerProcess())
        using (var challenger = new HostProcess(server.Url))
        using (var friend = new HostProcess(server.Url))
        {
            foreach (var player in new[] { challenger, friend })
                Assert.True(player.WaitFor("Authenticated successfully") >= 0, player.Output);
            // The platform's invite: the challenger challenges the friend's account.
            var (user, password) = challenger.Account();
            string answer = server.Post("challenges?opponent=" + friend.Account().user, user, password);
            long matchId = System.Text.Json.JsonDocument.Parse(answer).RootElement.GetProperty("matchId").GetInt64();

            // The platform delivers the accept on both sides.
            foreach (var player in new[] { friend, challenger })
                player.Send("press ChallengeAccepted " + matchId);
            foreach (var player in new[] { challenger, friend })
            {
                Assert.True(player.WaitFor("Challenge MatchStartInfo received: " + matchId) >= 0, player.Output);
                Assert.True(player.WaitFor("[table] rack") >= 0, player.Output);
            }
            int turn = challenger.WaitFor("[table] your turn");
            Assert.True(turn >= 0, challenger.Output);

            // Both quit after the break and accept the same challenge again: both tables show the host's saved balls.
            challenger.Send("shot 0 1");
            Assert.True(friend.WaitFor("Replay.FetchNext() 2 / 2") >= 0, friend.Output);
            string saved = Line(challenger, "[table] balls", turn);
            challenger.Send("quit");
            friend.Send("quit");
            using (var host = new HostProcess(server.Url, challenger.Prefs))
            using (var guest = new HostProcess(server.Url, friend.Prefs))
            {
                foreach (var player in new[] { guest, host })
                {
                    Assert.True(player.WaitFor("Authenticated successfully") >= 0, player.Output);
                    player.Send("press ChallengeAccepted " + matchId);
                }
                foreach (var player in new[] { host, guest })
                    Assert.Equal(saved, Line(player, "[table] balls"));
                // The resumed match goes on: the player to play shoots and both show the shot's outcome.
                HostProcess shooter = host.WaitFor("[table] your turn", 0, 5) >= 0 ? host : guest;
                Assert.True(shooter.WaitFor("[table] your turn") >= 0, shooter.Output);
                shooter.Send("shot 200 0.8");
                Assert.True(shooter.WaitFor("Reply from MatchSendTurn: ReplayAccepted") >= 0, shooter.Output);
                int[] outcome = { host.WaitFor("TurnOutcome 2"), guest.WaitFor("TurnOutcome 2") };
                Assert.True(outcome.Min() >= 0, host.Output + "\n" + guest.Output);
                Assert.Equal(Line(host, "[table] balls", outcome[0]), Line(guest, "[table] balls", outcome[1]));
            }
        }
    }
}
