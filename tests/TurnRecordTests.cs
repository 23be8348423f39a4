using UnityEngine;
using Xunit;

/// <summary>
/// How turns chain from one record to the next and what an outcome says about the match.
/// </summary>
public class TurnRecordTests
{
    [Fact]
    public void NewRecordStartsFromTheLastAcceptedOne()
    {
        Engine.Reset();
        var storage = new GameObject("storage").AddComponent<TurnRecordStorage>();
        FullTurnRecord first = storage.Latest();
        Assert.True(first.ServerAccepted);
        first.outcome.nextPlayerIndex = 1;

        FullTurnRecord second = storage.Add();
        Assert.Equal(1, second.outcome.currentPlayerIndex);
        Assert.Equal(1, second.outcome.nextPlayerIndex);
        Assert.False(second.ServerAccepted);
        Assert.True(storage.UnacceptedRecordsExist());

        // The unaccepted turn is skipped: the next one continues from the first.
        second.outcome.nextPlayerIndex = 0;
        FullTurnRecord third = storage.Add();
        Assert.Equal(1, third.outcome.currentPlayerIndex);
        Assert.Same(third, storage.Latest());
        Assert.Equal(3, storage.Count());
    }

    [Fact]
    public void OutcomeTellsWinnerCancelAndColours()
    {
        var outcome = new TurnOutcome();
        Assert.False(outcome.GameEnded());
        outcome.winningPlayerIndex = 1;
        Assert.True(outcome.GameEnded());
        Assert.False(outcome.ServerWon());

        outcome.SetMatchCanceled();
        Assert.True(outcome.MatchWasCanceled());
        Assert.True(outcome.GameEnded());

        outcome.currentPlayerIndex = 1;
        Assert.Equal(BallType.Type.Cue, outcome.GetColor(1));
        outcome.ColorDecided = true;
        outcome.ColorForCurrentPlayer = BallType.Type.Solid;
        Assert.Equal(BallType.Type.Solid, outcome.GetColor(1));
        Assert.Equal(BallType.Type.Striped, outcome.GetColor(0));

        outcome.BallInHand = true;
        outcome.Reset();
        Assert.False(outcome.ColorDecided);
        Assert.False(outcome.GameEnded());
        Assert.True(outcome.BallInHand);
        Assert.Equal(1, outcome.currentPlayerIndex);
    }
}
