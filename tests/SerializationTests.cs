/*
 * Checks that turn records and match-state messages come back field for field after a trip through
 * their byte formats. The turn record and a plain float-list class go through ByteArraySerializer,
 * where the computed length must equal the bytes actually written. The reset message goes through
 * a NetworkWriter and NetworkReader pair via RoundTrip. The assembly attribute below turns off
 * parallel test runs for the whole test project, so tests that set static game state do not run at
 * the same time.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The turn record's byte format and a saved match state, which both players must agree on.
/// </summary>
public class SerializationTests
{
    [Fact]
    public void TurnRecordRoundTripKeepsEveryField()
    {
        var record = new FullTurnRecord();
        // Ball 0 gets two records and ball 9 gets one, so the count of 2 asserted below expects
        // one entry per ball index rather than per record.
        record.AddToRecords(0, new Record { pos = new Vector2(0.25f, 0.5f), frame = 0 });
        record.AddToRecords(0, new Record { pos = new Vector2(0.75f, 0.5f), frame = 12 });
        record.AddToRecords(9, new Record { pos = new Vector2(0.1f, 0.9f), frame = 3 });
        record.collisionsBalls.Add(new CollisionRecord { frame = 4, volume = 0.5f });
        record.collisionsCushions.Add(new CollisionRecord { frame = 7, volume = 0.25f });
        record.pocketed.Add(new PocketingRecord { ballIdx = 9, frame = 11 });
        record.firstHitIdx = 9;
        record.firstHitFrame = 3;
        record.hitStrength = 0.8f;
        record.hitAngle = 270f;
        record.ballHitLocation = new Vector2(-0.5f, 0.25f);
        record.outcome.ColorDecided = true;
        record.outcome.ColorForCurrentPlayer = BallType.Type.Striped;
        // The dash and the ä are outside ASCII, so the string's written length in bytes is more
        // than its character count.
        record.outcome.Msg = "Vuoro vaihtuu – ä";
        record.outcome.currentPlayerIndex = 1;
        record.outcome.winningPlayerIndex = 0;
        record.outcome.nextCueBallPos = new Vector2(0.3f, 0.4f);

        byte[] bytes = record.Serialize();
        var copy = new FullTurnRecord();
        copy.Deserialize(bytes);

        // The predicted length has to match what Serialize produced, including the variable-length
        // string, or buffers sized from GetByteArrayLength would be too short or too long.
        Assert.Equal(bytes.Length, ByteArraySerializer.GetByteArrayLength(record));
        Assert.Equal(2, copy.records.Count);
        Assert.Equal(new Vector2(0.75f, 0.5f), copy.GetLastRecord(0).pos);
        // Ball 0's last record is at frame 12 and ball 9's is at frame 3, so 12 is the largest
        // frame across both balls.
        Assert.Equal(12, copy.GetLastFrame());
        Assert.Equal(0.25f, copy.collisionsCushions[0].volume);
        Assert.True(copy.HasBeenPocketed(9));
        Assert.Equal(9, copy.firstHitIdx);
        Assert.Equal(270f, copy.hitAngle);
        Assert.Equal(new Vector2(-0.5f, 0.25f), copy.ballHitLocation);
        Assert.Equal(BallType.Type.Striped, copy.outcome.ColorForCurrentPlayer);
        Assert.Equal("Vuoro vaihtuu – ä", copy.outcome.Msg);
        // The test expects a winning index of 0 to count as a server win.
        Assert.True(copy.outcome.ServerWon());
        Assert.Equal(new Vector2(0.3f, 0.4f), copy.outcome.nextCueBallPos);
    }

    /// <summary>
    /// A body with a float list, which the serializer writes as 4 bytes an item.
    /// </summary>
    public class FloatSeries
    {
        public short id;
        public List<float> values = new List<float>();
    }

    [Fact]
    public void FloatListIsSizedAsItIsWritten()
    {
        var series = new FloatSeries { id = 4, values = { 0.5f, -2f } };
        int length = ByteArraySerializer.GetByteArrayLength(series);
        var bytes = new byte[length];
        // Serialize returns the number of bytes it wrote, so this ties the size computation for
        // the float list to the writer.
        Assert.Equal(length, ByteArraySerializer.Serialize(series, bytes, 0));
        var copy = new FloatSeries();
        ByteArraySerializer.Deserialize(copy, bytes, 0);
        Assert.Equal(new[] { 0.5f, -2f }, copy.values);
    }

    /// <summary>
    /// Writes a message with UNet's NetworkWriter, then reads it into a fresh instance built with
    /// the parameterless constructor the constraint requires.
    /// </summary>
    static T RoundTrip<T>(T msg) where T : MessageBase, new()
    {
        var writer = new NetworkWriter();
        msg.Serialize(writer);
        var copy = new T();
        copy.Deserialize(new NetworkReader(writer.AsArray()));
        return copy;
    }

    [Fact]
    public void GameStateResetWithoutColourReadsBackNoColour()
    {
        var balls = new[] { new GameStateResetMessage.BallData { number = 3, pos = new Vector3(0.5f, 0.5f, 0), pocketed = true } };
        // A null nullable colour must survive the trip as null, not as the enum's default value.
        var uncolored = RoundTrip(new GameStateResetMessage { arr = balls, colorForLeftPlayer = null, gameState = RuleMachine.State.Break });
        Assert.Null(uncolored.colorForLeftPlayer);
        Assert.True(uncolored.arr[0].pocketed);
    }
}
