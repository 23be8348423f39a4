using System.Linq;
using Xunit;

/// <summary>
/// Single player: the computer takes the turns that fall to it.
/// </summary>
public class SinglePlayerTests
{
    [Fact]
    public void ComputerTakesItsTurnsUntilTheGameEnds()
    {
        using (var match = new OfflineMatch("OnSinglePlayer"))
        {
            // A break that touches nothing is a foul: the computer gets ball in hand and shoots.
            TurnOutcome outcome = match.Shoot(90, 0.2f);
            Assert.Equal(1, outcome.nextPlayerIndex);
            int computerShots = 0;
            for (int turn = 0; turn < 20 && match.Outcome.nextPlayerIndex == 1; turn++)
            {
                match.NextTurn(120);
                Assert.Equal(1, match.Outcome.currentPlayerIndex);
                Assert.True(match.Outcome.Timeout == false && match.Replay.current.hitStrength > 0);
                computerShots++;
            }
            Assert.True(computerShots > 0);

            match.ClearTable();
            match.Place(0, 7.2f, 2.2f);
            match.Place(8, 9.2f, 4.2f);
            match.ShootAt(9.2f, 4.2f, 0.5f);
            Assert.IsType<GameOverPopup>(match.Game.Top);
        }
    }
}
