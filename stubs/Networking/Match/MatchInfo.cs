// Stands in for UnityEngine.Networking.Match.MatchInfo and MatchInfoSnapshot (UNET matchmaker answers).
using UnityEngine.Networking.Types;

namespace UnityEngine.Networking.Match
{
    /// <summary>A created or joined match: where its relay is and which node the caller is in it.</summary>
    public class MatchInfo
    {
        public string address { get; internal set; }
        public int port { get; internal set; }
        public NetworkID networkId { get; internal set; }
        public NetworkAccessToken accessToken { get; internal set; }
        public NodeID nodeId { get; internal set; }
    }

    /// <summary>One entry of a match listing.</summary>
    public class MatchInfoSnapshot
    {
        public string name { get; internal set; }
        public NetworkID networkId { get; internal set; }
    }
}
