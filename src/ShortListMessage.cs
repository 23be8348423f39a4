/*
 * Serializes a list of ushorts as a ushort count followed by the values, so [5, 9] is written as
 * 2, 5, 9.
 */
using System.Collections.Generic;
using UnityEngine.Networking;

public class ShortListMessage : MessageTyped
{
    public List<ushort> numbers;

    public override void Deserialize(NetworkReader reader)
    {
        ushort count = reader.ReadUInt16();
        numbers = new List<ushort>(count);
        for (ushort i = 0; i < count; i++)
        {
            numbers.Add(reader.ReadUInt16());
        }
    }

    public override void Serialize(NetworkWriter writer)
    {
        // The count is cast to ushort, so the list must stay at 65535 entries or fewer.
        ushort count = (ushort)numbers.Count;
        writer.Write(count);
        for (ushort i = 0; i < count; i++)
        {
            writer.Write(numbers[i]);
        }
    }
}
