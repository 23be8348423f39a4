/*
 * Holds everything recorded about one shot: per-ball frame records, ball and cushion collisions,
 * the first ball hit, stroke strength and angle, pocketed balls and the turn outcome. It also
 * carries flags that track the turn through hit animation, recording, server acceptance, replay
 * and timers. AddToRecords groups frames by ball, and the query methods derive frame counts, last
 * frames and pocket tallies from those groups. Serialization delegates to ByteArraySerializer.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using System;

public class CollisionRecord {
    public short frame;
    public float volume;
}

public class FullTurnRecord {
    public bool HitAnimationStarted { get; set; }
    public bool HitAnimationFinished { get; set; }

    public bool RecordingFinished { get; set; }

    public bool ServerAccepted { get; set; }

    public bool TurnReplayStarted { get; set; }
    public bool TurnReplayFinished { get; set; }

    public bool OutcomeDone { get; set; }

    public bool TurnTimerStarted { get; set; }
    public bool ClientReplayFinished { get; set; }

    public float EstimatedMaxReplayTime { get; set; }

    public List<SingleBallRecord> records;
    public List<CollisionRecord> collisionsBalls;
    public List<CollisionRecord> collisionsCushions;
    /// <summary>
    /// 255 marks that no first hit has been recorded; FirstHitRecorded tests for it.
    /// </summary>
    public byte firstHitIdx;
    public short firstHitFrame;
    public float hitStrength;
    public float hitAngle;
    public Vector2 ballHitLocation;
    public List<PocketingRecord> pocketed;

    public TurnOutcome outcome;

    public float TimeStampRecordingDone { get; set; }

    public FullTurnRecord() {
        records = new List<SingleBallRecord>(15);
        pocketed = new List<PocketingRecord>(7);
        collisionsBalls = new List<CollisionRecord>();
        collisionsCushions = new List<CollisionRecord>();

        outcome = new TurnOutcome();

        Reset();
    }

    /// <summary>
    /// The new turn's current player is the previous turn's next player; next defaults to the same
    /// player until an outcome changes it.
    /// </summary>
    public void CopyFromLastRecord(FullTurnRecord last) {
        outcome.currentPlayerIndex = last.outcome.nextPlayerIndex;
        outcome.nextPlayerIndex = outcome.currentPlayerIndex;
    }

    /// <summary>
    /// Clears the first-hit markers, the progress flags and the outcome, but leaves the record
    /// lists, TurnTimerStarted, ClientReplayFinished, EstimatedMaxReplayTime and
    /// TimeStampRecordingDone untouched.
    /// </summary>
    public void Reset() {
        firstHitIdx = 255;
        firstHitFrame = -1;

        ServerAccepted =
        OutcomeDone =
        TurnReplayFinished = TurnReplayStarted =
        RecordingFinished =
        HitAnimationFinished = HitAnimationStarted = false;

        outcome.Reset();
    }

    public bool FirstHitRecorded() {
        return firstHitIdx != 255;
    }

    public void AddToRecords(byte ballIdx, Record r) {
        // A ball's group is created on its first record, so a ball that never moved has no entry
        // at all.
        SingleBallRecord sbr = records.FirstOrDefault(rec => rec.ballIdx == ballIdx);

        if (sbr == null) {
            sbr = new SingleBallRecord(ballIdx);
            records.Add(sbr);
        }

        sbr.records.Add(r);
    }

    public override string ToString() {
        return records.Count + " / " + pocketed.Count + " / " + firstHitIdx + " / " + firstHitFrame + " total " + CountTotalRecords();
    }

    public byte[] Serialize() {
        // The length is computed first so the buffer exactly fits what Serialize writes from
        // offset 0.
        int arrLength = ByteArraySerializer.GetByteArrayLength(this);

        byte[] arrBytes = new byte[arrLength];

        ByteArraySerializer.Serialize(this, arrBytes, 0);

        return arrBytes;
    }

    public void Deserialize(byte[] arrBytes) {
        Debug.Log("deserializing fullturnrecord of " + arrBytes.Length + " bytes");
        ByteArraySerializer.Deserialize(this, arrBytes, 0);
    }

    public int CountTotalRecords() {
        int cnt = 0;
        foreach (SingleBallRecord r in records) {
            cnt += r.records.Count;
        }
        return cnt;
    }

    /// <summary>
    /// Takes the frame of each ball's last record only, skipping balls with none; ball 0 ending at
    /// frame 120 and ball 3 at 95 gives 120, and no records gives 0.
    /// </summary>
    public short GetLastFrame() {
        short max = 0;
        for (int r = 0; r < records.Count; ++r) {
            if (records[r].records.LastOrDefault() == null) {
                continue;
            }

            max = (short)Mathf.Max(max, records[r].records.LastOrDefault().frame);
        }
        return max;
    }

    public Record GetLastRecord(byte forThisBall) {
        SingleBallRecord sbr = records.FirstOrDefault(r => r.ballIdx == forThisBall);

        if (sbr == null) {
            return null;
        }

        return sbr.records.LastOrDefault();
    }

    public bool HasBeenPocketed(byte ballIdx) {
        PocketingRecord r = pocketed.FirstOrDefault(p => p.ballIdx == ballIdx);
        return r != null;
    }

    /// <summary>
    /// Classification is by index alone: 0 is cue, 8 is eight, 1–7 solid, 9 and up striped;
    /// pocketing 2, 9 and 11 gives Solid 1 and Striped 2.
    /// </summary>
    public int PocketedCount(BallType.Type ofType) {
        IEnumerable<PocketingRecord> typePocketables = pocketed.Where(p =>
            ofType == BallType.Type.Cue && p.ballIdx == 0 ||
            ofType == BallType.Type.Eight && p.ballIdx == 8 ||
            ofType == BallType.Type.Solid && (p.ballIdx < 8 && p.ballIdx > 0) ||
            ofType == BallType.Type.Striped && p.ballIdx > 8
        );

        return typePocketables.Count();
    }

    public void EstimateReplayTime() {
        // Converts the last frame into seconds of physics steps; with fixedDeltaTime 0.02 and last
        // frame 150 the estimate is 3.0 s.
        EstimatedMaxReplayTime = Time.fixedDeltaTime * GetLastFrame();
    }

    /// <summary>
    /// Null when the cue ball has no group or an empty one; otherwise the position of its first
    /// record.
    /// </summary>
    public Vector2? GetFirstCueballPos() {
        SingleBallRecord sbr = records.FirstOrDefault(r => r.ballIdx == 0);

        if (sbr == null) {
            return null;
        }

        if (sbr.records.Count == 0) {
            return null;
        }

        return sbr.records.First().pos;
    }
}
