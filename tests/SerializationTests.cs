using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The turn record's byte format and the network messages' layout, which both players must agree on.
/// </summary>
public class SerializationTests
{
    public class AllKinds
    {
        public Vector3 v3;
        public Quaternion q;
        public List<float> floats = new List<float>();
        public short s;
    }

    [Fact]
    public void TurnRecordRoundTripKeepsEveryField()
    {
        var record = new FullTurnRecord();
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
        record.outcome.Msg = "Vuoro vaihtuu – ä";
        record.outcome.currentPlayerIndex = 1;
        record.outcome.winningPlayerIndex = 0;
        record.outcome.nextCueBallPos = new Vector2(0.3f, 0.4f);

        byte[] bytes = record.Serialize();
        var copy = new FullTurnRecord();
        copy.Deserialize(bytes);

        Assert.Equal(bytes.Length, ByteArraySerializer.GetByteArrayLength(record));
        Assert.Equal(2, copy.records.Count);
        Assert.Equal(new Vector2(0.75f, 0.5f), copy.GetLastRecord(0).pos);
        Assert.Equal(12, copy.GetLastFrame());
        Assert.Equal(0.25f, copy.collisionsCushions[0].volume);
        Assert.True(copy.HasBeenPocketed(9));
        Assert.Equal(9, copy.firstHitIdx);
        Assert.Equal(270f, copy.hitAngle);
        Assert.Equal(new Vector2(-0.5f, 0.25f), copy.ballHitLocation);
        Assert.Equal(BallType.Type.Striped, copy.outcome.ColorForCurrentPlayer);
        Assert.Equal("Vuoro vaihtuu – ä", copy.outcome.Msg);
        Assert.True(copy.outcome.ServerWon());
        Assert.Equal(new Vector2(0.3f, 0.4f), copy.outcome.nextCueBallPos);
    }

    [Fact]
    public void VectorsQuaternionsAndFloatListsRoundTrip()
    {
        var value = new AllKinds { v3 = new Vector3(1, -2, 3.5f), q = new Quaternion(0.1f, 0.2f, 0.3f, 0.9f), s = -7 };
        value.floats.AddRange(new[] { 1.5f, -2f });
        byte[] bytes = new byte[64];
        int end = ByteArraySerializer.Serialize(value, bytes, 0);

        var copy = new AllKinds();
        Assert.Equal(end, ByteArraySerializer.Deserialize(copy, bytes, 0));
        Assert.Equal(value.v3, copy.v3);
        Assert.Equal(value.q.w, copy.q.w);
        Assert.Equal(new List<float> { 1.5f, -2f }, copy.floats);
        Assert.Equal(-7, copy.s);
    }

    [Fact]
    public void CorruptLengthsAreRejected()
    {
        var record = new FullTurnRecord();
        record.outcome.Msg = "abc";
        byte[] bytes = record.Serialize();
        // The first field is the records list: a count larger than the data left is refused.
        byte[] badCount = (byte[])bytes.Clone();
        BitConverter.GetBytes((short)5000).CopyTo(badCount, 0);
        Assert.Throws<ArgumentOutOfRangeException>(() => new FullTurnRecord().Deserialize(badCount));

        // The message string's 2-byte length sits just before its 3 bytes.
        int msgLength = Array.LastIndexOf(bytes, (byte)'a') - 2;
        byte[] badString = (byte[])bytes.Clone();
        BitConverter.GetBytes((short)-1).CopyTo(badString, msgLength);
        Assert.Throws<ArgumentOutOfRangeException>(() => new FullTurnRecord().Deserialize(badString));
    }

    static T RoundTrip<T>(T msg) where T : MessageBase, new()
    {
        var writer = new NetworkWriter();
        msg.Serialize(writer);
        var copy = new T();
        copy.Deserialize(new NetworkReader(writer.AsArray()));
        return copy;
    }

    [Fact]
    public void MessagesReadBackWhatWasWritten()
    {
        var hit = RoundTrip(new HitMessage { force = new Vector3(0.5f, -0.5f, 0), ballHitLocation = new Vector2(0.1f, 0.2f), currentTurn = 7, cueBallPos = new Vector3(0.2f, 0.3f, 0) });
        Assert.Equal(new Vector3(0.5f, -0.5f, 0), hit.force);
        Assert.Equal(7, hit.currentTurn);
        Assert.Equal(new Vector3(0.2f, 0.3f, 0), hit.cueBallPos);

        var balls = new[] { new GameStateResetMessage.BallData { number = 3, pos = new Vector3(0.5f, 0.5f, 0), pocketed = true } };
        var colored = RoundTrip(new GameStateResetMessage { arr = balls, colorForLeftPlayer = BallType.Type.Solid, gameState = RuleMachine.State.ColorDecided, ballInHand = true, currentPlayerIndex = 1, matchId = 123456789012L });
        Assert.Equal(BallType.Type.Solid, colored.colorForLeftPlayer);
        Assert.Equal(RuleMachine.State.ColorDecided, colored.gameState);
        Assert.True(colored.arr[0].pocketed);
        Assert.Equal(123456789012L, colored.matchId);
        var uncolored = RoundTrip(new GameStateResetMessage { arr = balls, colorForLeftPlayer = null, gameState = RuleMachine.State.Break });
        Assert.Null(uncolored.colorForLeftPlayer);

        var vectors = RoundTrip(new VecArrMessage { arr = new[] { new Vector3(1, 2, 3), new Vector3(4, 5, 6) } });
        Assert.Equal(new Vector3(4, 5, 6), vectors.arr[1]);
        var shorts = RoundTrip(new ShortListMessage { numbers = new List<ushort> { 1, 65535 } });
        Assert.Equal(new List<ushort> { 1, 65535 }, shorts.numbers);
        var bytes = RoundTrip(new ByteMessage { b = new byte[] { 0, 200, 7 } });
        Assert.Equal(new byte[] { 0, 200, 7 }, bytes.b);
        var timer = RoundTrip(new TimerSyncMessage { time = 12.5f, turn = 4 });
        Assert.Equal(12.5f, timer.time);
        Assert.Equal(4, timer.turn);
    }

    [Fact]
    public void PacketStartsWithItsTypeAsLittleEndianShort()
    {
        var writer = new NetworkWriter();
        writer.Write((short)1001);
        new TimeoutMessage { turn = 3 }.Serialize(writer);
        Assert.Equal(new byte[] { 0xE9, 0x03, 3, 0 }, writer.AsArray()[..writer.Position]);
        var reader = new NetworkReader(writer.AsArray());
        Assert.Equal(1001, reader.ReadInt16());
        Assert.Equal(3, new NetworkReaderMessage(reader).ReadMessage<TimeoutMessage>().turn);
    }
}
