// Stands in for the engine maker's matchmaker and relay servers, as seen by NetworkMatch and
// NetworkTransport: kept in the game server stand-in process (HttpRelay).
using System.Collections.Generic;
using UnityEngine.Networking.Match;
using UnityEngine.Networking.Types;

namespace UnityEngine.Networking
{
    /// <summary>A Connect, Data or Disconnect event the relay delivers to one node of a match.</summary>
    internal struct RelayPacket
    {
        public NetworkEventType type;
        public NodeID from;
        public int channel;
        public byte[] data;
    }

    /// <summary>
    /// Matches whose nodes (one host, any number of peers) talk through the relay: each peer links
    /// to the host, and packets travel only along those links.
    /// </summary>
    internal interface IRelay
    {
        /// <summary>Set by the host (or a test) to the game server stand-in's relay.</summary>
        static IRelay Current;

        MatchInfo CreateMatch(string name, bool advertise, string password);

        /// <summary>Null with a reason when the match is missing or the password differs.</summary>
        MatchInfo JoinMatch(NetworkID id, string password, out string failure);

        List<MatchInfoSnapshot> ListMatches(string nameFilter, bool hidePrivate);

        bool DestroyMatch(NetworkID id);

        /// <summary>
        /// Brings a node on line with a token of the match. A peer links to the host at once: both get a
        /// Connect event. Fails when the match, the token or (for a peer) the host is missing.
        /// </summary>
        NetworkError Open(NetworkID id, NodeID node, NetworkAccessToken token, bool asHost, out NodeID hostNode);

        void Send(NetworkID id, NodeID from, NodeID to, int channel, byte[] data);

        /// <summary>Breaks the link between the two nodes; the other side gets a Disconnect event.</summary>
        void Disconnect(NetworkID id, NodeID from, NodeID to);

        /// <summary>Takes the node off line; a leaving host ends the match for everyone.</summary>
        void Close(NetworkID id, NodeID node);

        bool Receive(NetworkID id, NodeID node, out RelayPacket packet);
    }
}
