/*
 * Carries a float time and an int turn, written and read in that order, four bytes each.
 */
using UnityEngine.Networking;

public class TimerSyncMessage : MessageTyped
{
    public float time;
    public int turn;

    public override void Deserialize(NetworkReader reader)
    {
        time = reader.ReadSingle();
        turn = reader.ReadInt32();
    }

    public override void Serialize(NetworkWriter writer)
    {
        writer.Write(time);
        writer.Write(turn);
    }
}
