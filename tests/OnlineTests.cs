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
            int accepted = first.WaitFor("Reply from MatchSendTurn: ReplayAccepted", turn);
            Assert.True(accepted >= 0, first.Output);
            Assert.True(second.WaitFor("Replay.FetchNext() 2 / 2") >= 0, second.Output);

            // Whoever plays next waits past the turn time: the server's timeout reaches both sides.
            // "your turn" follows "to play" in the same frame on the side whose turn it is.
            int after = first.WaitFor(" to play", accepted);
            Assert.True(after >= 0, first.Output);
            HostProcess next = first.WaitFor("[table] your turn", after, 5) >= 0 ? first : second;
            Assert.True(next.WaitFor("[table] your turn", next == first ? accepted : 0) >= 0, next.Output);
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
}
