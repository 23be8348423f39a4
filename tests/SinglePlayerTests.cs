using System.Linq;
using Xunit;

/// <summary>
/// Single player: the computer takes the turns that fall to it.
/// </summary>
public class SinglePlayerTests
{
    [Fact]
    public void ComputerTakesTheTurnsThatFallToIt()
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
        }
    }
}
