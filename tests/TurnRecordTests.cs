using UnityEngine;
using Xunit;

/// <summary>
/// How turns chain from one record to the next, what an outcome says about the match, and the table
/// space that records and messages use.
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

    [Fact]
    public void TableSpaceMapsTheTableRectangleToZeroOne()
    {
        Engine.Reset();
        var go = new GameObject("table");
        go.AddComponent<RectTransform>().sizeDelta = new Vector2(20, 10);
        go.transform.position = new Vector3(1, 2, 0);
        var table = go.AddComponent<TableArea>();
        Engine.Frame(0.02f);

        var v = new Vector3(6, -0.5f, 3);
        table.ToTableSpace(ref v);
        Assert.Equal(new Vector3(0.75f, 0.25f, 3), v);
        table.ToWorld(ref v);
        Assert.Equal(new Vector3(6, -0.5f, 3), v);
        var corner = new Vector2(0, 1);
        table.ToWorld(ref corner);
        Assert.Equal(new Vector2(-9, 7), corner);

        var inside = new Vector2();
        for (int i = 0; i < 20; i++)
        {
            table.GetRandomPositionFromTable(0.5f, ref inside);
            Assert.InRange(inside.x, -8.5f, 10.5f);
            Assert.InRange(inside.y, -2.5f, 6.5f);
        }
    }
}
