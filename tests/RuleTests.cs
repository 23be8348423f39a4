using UnityEngine;
using Xunit;

/// <summary>
/// The rules of eight-ball as RuleMachine applies them to real shots on the host's table. Each
/// layout puts the balls that matter in the top right corner, in line with its pocket at (10.1, 5.1).
/// </summary>
public class RuleTests
{
    static void Break(OfflineMatch match)
    {
        match.Shoot(0, 1f);
        Assert.Equal(RuleMachine.State.ColorUndecided, match.Rules.state);
        match.ClearTable();
    }

    /// <summary>
    /// The ball goes into the top right pocket from the cue ball's position.
    /// </summary>
    static TurnOutcome Pot(OfflineMatch match, int number, float strength = 0.5f)
    {
        match.Place(0, 7.2f, 2.2f);
        match.Place(number, 9.2f, 4.2f);
        return match.ShootAt(9.2f, 4.2f, strength);
    }

    /// <summary>
    /// The ball lies just off the pocket with the cue ball right behind it: a full hit sends both in.
    /// </summary>
    static TurnOutcome PotWithScratch(OfflineMatch match, int number)
    {
        match.Place(number, 9.39f, 4.39f);
        match.Place(0, 9.03f, 4.03f);
        return match.ShootAt(9.39f, 4.39f, 1f);
    }

    [Fact]
    public void BreakWithoutContactGivesBallInHandAtTheStartToTheOtherPlayer()
    {
        using (var match = new OfflineMatch())
        {
            TurnOutcome outcome = match.Shoot(90, 0.2f);
            Assert.Equal(RuleMachine.State.Break, match.Rules.state);
            Assert.True(outcome.BallInHand);
            Assert.Equal(1, outcome.nextPlayerIndex);
            Assert.Equal(new Vector2(0.25f, 0.5f), outcome.nextCueBallPos);
        }
    }

    [Fact]
    public void FirstPocketedBallDecidesColoursThenTheOtherGroupFirstIsAFoul()
    {
        using (var match = new OfflineMatch())
        {
            Break(match);
            byte shooter = match.Outcome.nextPlayerIndex;
            TurnOutcome outcome = Pot(match, 3);
            Assert.True(outcome.ColorDecided);
            Assert.Equal(RuleMachine.State.ColorDecided, match.Rules.state);
            Assert.Equal(BallType.Type.Solid, match.Rules.GetPlayer(shooter).type);
            Assert.Equal(shooter, outcome.nextPlayerIndex);
            Assert.False(outcome.BallInHand);

            outcome = Pot(match, 12);
            Assert.Equal(Translate.String("#RULE_OBJECT_FIRST"), outcome.Msg);
            Assert.True(outcome.BallInHand);
            Assert.NotEqual(shooter, outcome.nextPlayerIndex);
        }
    }

    [Fact]
    public void PocketedCueBallIsAFoulAndDecidesNoColour()
    {
        using (var match = new OfflineMatch())
        {
            Break(match);
            byte shooter = match.Outcome.nextPlayerIndex;
            TurnOutcome outcome = PotWithScratch(match, 5);
            Assert.Equal(Translate.String("#RULE_CUE_POCKETED"), outcome.Msg);
            Assert.False(outcome.ColorDecided);
            Assert.True(outcome.BallInHand);
            Assert.NotEqual(shooter, outcome.nextPlayerIndex);
        }
    }

    [Fact]
    public void ShotReachingNoCushionIsAFoul()
    {
        using (var match = new OfflineMatch())
        {
            Break(match);
            match.Place(0, 0f, 0f);
            match.Place(4, 1f, 0f);
            TurnOutcome outcome = match.ShootAt(1f, 0f, 0.05f);
            Assert.Equal(Translate.String("#RULE_FAILED_CUSHION"), outcome.Msg);
            Assert.True(outcome.BallInHand);
        }
    }

    /// <summary>
    /// With the shooter's group cleared, the eight wins, unless the cue ball follows it in.
    /// </summary>
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void EightBallAfterTheGroupWinsUnlessTheCueBallFollows(bool scratch)
    {
        using (var match = new OfflineMatch())
        {
            Break(match);
            byte shooter = match.Outcome.nextPlayerIndex;
            Pot(match, 1);
            Assert.Equal(BallType.Type.Solid, match.Rules.GetPlayer(shooter).type);
            // The other solids lie in the other pockets' bottoms and drop with the next shot.
            var pockets = new[] { new Vector2(-10.1f, -5.1f), new Vector2(0, -5.25f), new Vector2(10.1f, -5.1f), new Vector2(-10.1f, 5.1f), new Vector2(0, 5.25f) };
            for (int number = 3; number <= 7; number++)
                match.Place(number, pockets[number - 3].x, pockets[number - 3].y);
            TurnOutcome outcome = Pot(match, 2);
            Assert.Equal(shooter, outcome.nextPlayerIndex);

            outcome = scratch ? PotWithScratch(match, 8) : Pot(match, 8);
            Assert.True(outcome.GameEnded());
            Assert.Equal(scratch, outcome.winningPlayerIndex != shooter);
        }
    }

    /// <summary>
    /// A saved state names the left player's colour; whoever is to play, the left player gets it.
    /// </summary>
    [Fact]
    public void ReloadedStateGivesTheSavedColourToTheLeftPlayer()
    {
        using (var match = new OfflineMatch())
        {
            match.Rules.LoadGameState(new GameStateResetMessage { colorForLeftPlayer = BallType.Type.Solid, gameState = RuleMachine.State.ColorDecided, currentPlayerIndex = 1 });
            Assert.Equal(BallType.Type.Solid, match.Rules.GetPlayer(0).type);
            Assert.Equal(BallType.Type.Striped, match.Rules.GetPlayer(1).type);
        }
    }
}
