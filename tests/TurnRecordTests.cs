using UnityEngine;
using Xunit;

/// <summary>
/// How turns chain from one record to the next.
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
}
