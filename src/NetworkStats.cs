/*
 * Records one entry for every network packet sent or received, holding its type, channel, byte
 * length, frame and time, and reports per-type totals. UNETClient calls AddToStats as packets go
 * out or come in. Start builds a lookup from message-type numbers to the constant names on
 * PoolMsgType, so reports print names. Pressing T with debug keys enabled, or destroying the
 * component, logs the totals sorted by byte count in descending order. Entries stay in one list
 * for the component's lifetime, and every report is built from that full list.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;

public class NetworkStats : MonoBehaviour
{
    bool logging = true;
    List<Data> logs = new List<Data>();
    /// <summary>
    /// Filled in Start. Before then, TypeToName falls back to printing the number.
    /// </summary>
    Dictionary<short, string> fieldNames = new Dictionary<short, string>(20);

    struct Data
    {
        public short msgType;
        public int channel;
        public int length;
        public int frame;
        public bool sent;
        /// <summary>
        /// Set only on the aggregated rows that TotalStats builds, where it counts the packets of
        /// that type. Per-packet entries leave it at 0.
        /// </summary>
        public int amount;
        public float secondsSinceStart;
    }

    void Start()
    {
        Type t = typeof(PoolMsgType);
        var fields = t.GetLiteralFieldsExt();
        
        foreach (var field in fields)
        {
            // GetValue(null) reads the constant, and the cast unboxes it, so each returned field
            // must hold a short.
            fieldNames.Add((short)field.GetValue(null), field.Name);
        }
    }

    public void AddToStats(short msgType, int channel, int length, bool sent)
    {
        if (!logging)
            return;

        logs.Add(new Data()
        {
            msgType = msgType,
            channel = channel,
            length = length,
            frame = Time.frameCount,
            sent = sent,
            secondsSinceStart = Time.unscaledTime
        });
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.T) &&
            RuntimeConfiguration.debugKeysEnabled)
        {
            Debug.Log(GetTotalStatsFormatted());
        }
    }

    string GetTotalStatsFormatted()
    {
        if (!logging)
            return string.Empty;

        string result = string.Empty;

        var totalStats = TotalStats();
        foreach(var d in totalStats)
        {
            // Each line reads name, total bytes, packet count. For example, ten 12-byte
            // GameStateEvent packets print as "GameStateEvent 120 10".
            result += TypeToName(d.msgType) + " " + d.length + " " + d.amount + "\n";
        }
        // Sum of the per-type byte totals, which equals the bytes of every logged packet, sent and
        // received together.
        int total = totalStats.Sum(d => d.length);

        result += "Total: " + total;

        return result;
    }

    string GetEveryPacketCSV()
    {
        if (!logging)
            return string.Empty;

        // Columns are separated by tabs: one header row, then one row per logged packet in the
        // order it was logged.
        string sep = "\t";
        string result =
            "Channel" + sep +
            "Frame" + sep +
            "SecondsSinceStart" + sep +
            "Type" + sep +
            "Sent" + sep +
            "Length" + "\n";

        foreach (var data in logs)
        {
            result +=
                data.channel + sep +
                data.frame + sep +
                data.secondsSinceStart + sep +
                TypeToName(data.msgType) + sep +
                data.sent + sep +
                data.length + '\n';
        }

        return result;
    }

    string TypeToName(short msgType)
    {
        string result = null;
        bool found = fieldNames.TryGetValue(msgType, out result);
        if (found)
        {
            return result;
        }
        else
        {
            // Types without a named constant print as their number, e.g. "999".
            return msgType.ToString();
        }
    }

    void OnDestroy()
    {
        if (logging)
        {
            Debug.Log(GetTotalStatsFormatted());
        }
    }

    List<Data> TotalStats()
    {
        var resultList = new List<Data>();

        // Makes one pass over logs for each distinct type. For example, types 206, 206 and 207
        // with lengths 10, 10 and 50 give 207 (50 bytes, 1 packet) before 206 (20 bytes, 2
        // packets), because rows are sorted by total length.
        var distinctTypes = logs.Select(d => d.msgType).Distinct();

        foreach(var type in distinctTypes)
        {
            var typedList = logs.Where(d => d.msgType == type);

            int tempLenSum = typedList.Sum(d => d.length);
            int tempCount = typedList.Count();

            resultList.Add(new Data()
            {
                msgType = type,
                length = tempLenSum,
                amount = tempCount
            });
        }

        return resultList.OrderByDescending(d => d.length).ToList();
    }
}
