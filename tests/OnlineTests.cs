using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using Xunit;

/// <summary>
/// An online match between two game instances (two host processes) through the game server stand-in.
/// </summary>
public class OnlineTests
{
    [Fact]
    public void PairedPlayersPlayTurnsTimeOutAndForfeitToAResult()
    {
        using (var server = new ServerProcess())
        using (var first = new HostProcess(server.Url))
        using (var second = new HostProcess(server.Url))
        {
            foreach (var player in new[] { first, second })
            {
                Assert.True(player.WaitFor("[screen] MainMenuScene") >= 0, player.Output);
                Assert.True(player.WaitFor("Authenticated successfully") >= 0, player.Output);
                player.Send("press OnPlayOnline", "wait 1", "press OnPlay 1");
                Assert.True(player.WaitFor("[popup] PopupMatchMaking") >= 0, player.Output);
            }

            // The one who asked first hosts and breaks; the other replays the shot.
            int turn = first.WaitFor("[table] your turn");
            Assert.True(turn >= 0, first.Output);
            Assert.True(second.WaitFor("firing event OnGameStarted") >= 0, second.Output);
            // Both sides also reach each other through the engine's relay.
            foreach (var player in new[] { first, second })
                Assert.True(player.WaitFor("Connected through relay") >= 0, player.Output);
            first.Send("shot 0 1");
            Assert.True(first.WaitFor("Reply from MatchSendTurn: ReplayAccepted", turn) >= 0, first.Output);
            Assert.True(second.WaitFor("Replay.FetchNext() 2 / 2") >= 0, second.Output);

            // Whoever plays next waits past the turn time: the server's timeout reaches both sides.
            HostProcess next = first.WaitFor("[table] your turn", turn + 1, 30) >= 0 ? first : second;
            Assert.True(next.WaitFor("[table] your turn", next == first ? turn + 1 : 0) >= 0, next.Output);
            foreach (var player in new[] { first, second })
                Assert.True(player.WaitFor("TurnOutcome 3 True", 0, 60) >= 0, player.Output);

            // A forfeit from the pause popup ends the match on both sides.
            HostProcess quitter = next == first ? second : first;
            quitter.Send("back", "press OnForfeit");
            foreach (var player in new[] { first, second })
                Assert.True(player.WaitFor("[popup] GameOverScene") >= 0, player.Output);
            // The winner takes both entry fees: 500 to start, 50 paid, 100 won.
            var (user, password) = next.Account();
            Assert.Contains("550", server.Get("wallet", user, password));
        }
    }

    /// <summary>
    /// A signed-in account talking to the server as WELTADORServer does.
    /// </summary>
    static HttpClient Account(ServerProcess server, string name)
    {
        var client = new HttpClient { BaseAddress = new Uri(server.Url + "/api/") };
        var fields = new Dictionary<string, string> { ["Username"] = name, ["Password"] = "pw" };
        client.PostAsync("account/register", new FormUrlEncodedContent(fields)).Result.EnsureSuccessStatusCode();
        var login = new Dictionary<string, string> { ["username"] = name, ["password"] = "pw", ["grant_type"] = "password" };
        string token = client.PostAsync("token", new FormUrlEncodedContent(login)).Result.Content.ReadAsStringAsync().Result;
        client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer",
            JsonDocument.Parse(token).RootElement.GetProperty("access_token").GetString());
        return client;
    }

    static JsonElement Post(HttpClient client, string path, string body = null)
    {
        var content = body == null ? null : new StringContent(JsonSerializer.Serialize(body), System.Text.Encoding.UTF8, "application/json");
        return JsonDocument.Parse(client.PostAsync(path, content).Result.Content.ReadAsStringAsync().Result).RootElement;
    }

    [Fact]
    public void ServerAcceptsEachTurnOnceInOrderAndRelaysIt()
    {
        using (var server = new ServerProcess())
        {
            HttpClient host = Account(server, "host"), guest = Account(server, "guest");
            Assert.Equal(0, Post(host, "match/request?location=1&card=0").GetProperty("matchId").GetInt64());
            long id = Post(guest, "match/request?location=1&card=0").GetProperty("matchId").GetInt64();
            Assert.True(Post(host, "match/request?location=1&card=0").GetProperty("isServer").GetBoolean());
            Post(host, "match/" + id + "/state?state=" + (int)MatchState.ActivelyPlaying);

            string shot = Convert.ToBase64String(new byte[] { 202, 0, 1, 2 });
            Assert.Equal((int)TurnSignaling.ReplayAccepted, Post(host, "match/" + id + "/turn?turn=1&replaySeconds=1", shot).GetProperty("state").GetInt32());
            Assert.Equal((int)TurnSignaling.ReplayRejected, Post(host, "match/" + id + "/turn?turn=1&replaySeconds=1", shot).GetProperty("state").GetInt32());
            Assert.Equal((int)TurnSignaling.ReplayRejected, Post(guest, "match/" + id + "/turn?turn=5&replaySeconds=1", shot).GetProperty("state").GetInt32());
            var update = JsonDocument.Parse(guest.GetStringAsync("match/" + id + "/data").Result).RootElement;
            Assert.Equal(shot, update.GetProperty("datas")[0].GetString());
            Assert.Equal(2, update.GetProperty("currentTurn").GetInt32());
        }
    }
}
