/*
 * Received message tagged with an id. Instances sort by ascending messageId, and the ushorts are
 * subtracted as ints, so the result cannot overflow.
 */
using UnityEngine;
using System;

public class WaitingMessage : IComparable<WaitingMessage>
{
    public ushort messageId;
    public short messageType;
    public NetworkReaderMessage msg;

    public int CompareTo(WaitingMessage other)
    {
        return messageId - other.messageId;
    }
}
