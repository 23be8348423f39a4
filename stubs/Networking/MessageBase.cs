// Stands in for UnityEngine.Networking.MessageBase (UNET): a message that writes and reads its own fields.
namespace UnityEngine.Networking
{
    public abstract class MessageBase
    {
        public virtual void Deserialize(NetworkReader reader) { }

        public virtual void Serialize(NetworkWriter writer) { }
    }
}
