/*
 * Wraps a received NetworkReader so a handler can deserialize its remaining bytes into a typed
 * MessageBase when it needs them.
 */
using UnityEngine.Networking;

public class NetworkReaderMessage
{
    NetworkReader reader;

    public NetworkReaderMessage (NetworkReader reader)
    {
        this.reader = reader;
    }	

    public TMsg ReadMessage<TMsg>() where TMsg : MessageBase, new()
    {
        TMsg msg = new TMsg();
        msg.Deserialize(reader);

        return msg;
    }
}
