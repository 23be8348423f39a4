// Stands in for UnityEngine.Networking.Types (UNET): relay ids and the access token of a match.
using System;

namespace UnityEngine.Networking.Types
{
    public enum NetworkID : ulong { }

    public enum NodeID : ushort { }

    public enum SourceID : ulong { }

    /// <summary>The matchmaker's proof that a node may use a match on the relay.</summary>
    public class NetworkAccessToken
    {
        public byte[] array;

        public NetworkAccessToken(byte[] array)
        {
            this.array = array;
        }

        public string GetByteString()
        {
            return Convert.ToBase64String(array);
        }
    }
}
