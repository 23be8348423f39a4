// Stands in for the engine maker's matchmaker and relay servers, kept in this process: matches in a
// registry, one event queue per node.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using UnityEngine.Networking.Match;
using UnityEngine.Networking.Types;

namespace UnityEngine.Networking
{
    internal class InProcessRelay : IRelay
    {
        class Room
        {
            public string name;
            public string password;
            public bool advertise;
            public NodeID host;
            public ushort nextNode = 1;
            public bool hostOnline;
            public readonly HashSet<string> tokens = new HashSet<string>();
            public readonly HashSet<NodeID> linkedPeers = new HashSet<NodeID>();
        }

        readonly Dictionary<NetworkID, Room> rooms = new Dictionary<NetworkID, Room>();
        readonly Dictionary<(NetworkID, NodeID), Queue<RelayPacket>> inboxes = new Dictionary<(NetworkID, NodeID), Queue<RelayPacket>>();

        /// <summary>Gives the caller a new node of the match and a new token for it.</summary>
        static MatchInfo Admit(NetworkID id, Room room)
        {
            NodeID node = (NodeID)room.nextNode++;
            byte[] token = RandomNumberGenerator.GetBytes(64);
            room.tokens.Add(Convert.ToBase64String(token));
            return new MatchInfo { address = "in-process", port = 0, networkId = id, nodeId = node, accessToken = new NetworkAccessToken(token) };
        }

        public MatchInfo CreateMatch(string name, bool advertise, string password)
        {
            NetworkID id;
            do id = (NetworkID)(ulong)System.Random.Shared.NextInt64(1, long.MaxValue);
            while (rooms.ContainsKey(id));
            var room = new Room { name = name, password = password ?? string.Empty, advertise = advertise };
            rooms[id] = room;
            MatchInfo info = Admit(id, room);
            room.host = info.nodeId;
            return info;
        }

        public MatchInfo JoinMatch(NetworkID id, string password, out string failure)
        {
            Room room;
            failure = !rooms.TryGetValue(id, out room) ? "Match not found"
                : room.password != (password ?? string.Empty) ? "Wrong password" : null;
            return failure == null ? Admit(id, room) : null;
        }

        public List<MatchInfoSnapshot> ListMatches(string nameFilter, bool hidePrivate)
        {
            return rooms.Where(r => r.Value.advertise && r.Value.name.Contains(nameFilter ?? string.Empty)
                    && !(hidePrivate && r.Value.password.Length > 0))
                .Select(r => new MatchInfoSnapshot { name = r.Value.name, networkId = r.Key })
                .ToList();
        }

        public bool DestroyMatch(NetworkID id)
        {
            Room room;
            if (!rooms.TryGetValue(id, out room))
                return false;
            foreach (NodeID peer in room.linkedPeers)
            {
                Post(id, peer, NetworkEventType.DisconnectEvent, room.host);
                Post(id, room.host, NetworkEventType.DisconnectEvent, peer);
            }
            rooms.Remove(id);
            return true;
        }

        public NetworkError Open(NetworkID id, NodeID node, NetworkAccessToken token, bool asHost, out NodeID hostNode)
        {
            Room room;
            hostNode = default(NodeID);
            if (!rooms.TryGetValue(id, out room))
                return NetworkError.Timeout;
            // Any token issued for the match will do: one process keeps one token per match, and a
            // test may run both sides in one process.
            if (token == null || !room.tokens.Contains(token.GetByteString()) || asHost != (node == room.host))
                return NetworkError.WrongOperation;
            if (!asHost && !room.hostOnline)
                return NetworkError.Timeout;

            hostNode = room.host;
            if (!inboxes.ContainsKey((id, node)))
                inboxes[(id, node)] = new Queue<RelayPacket>();
            if (asHost)
            {
                room.hostOnline = true;
            }
            else
            {
                room.linkedPeers.Add(node);
                Post(id, room.host, NetworkEventType.ConnectEvent, node);
                Post(id, node, NetworkEventType.ConnectEvent, room.host);
            }
            return NetworkError.Ok;
        }

        public void Send(NetworkID id, NodeID from, NodeID to, int channel, byte[] data)
        {
            if (Linked(id, from, to))
                Post(id, to, NetworkEventType.DataEvent, from, channel, data);
        }

        public void Disconnect(NetworkID id, NodeID from, NodeID to)
        {
            if (!Linked(id, from, to))
                return;
            Room room = rooms[id];
            room.linkedPeers.Remove(from == room.host ? to : from);
            Post(id, to, NetworkEventType.DisconnectEvent, from);
        }

        public void Close(NetworkID id, NodeID node)
        {
            Room room;
            if (rooms.TryGetValue(id, out room))
            {
                if (node == room.host && room.hostOnline)
                    DestroyMatch(id);
                else
                    Disconnect(id, node, room.host);
            }
            inboxes.Remove((id, node));
        }

        public bool Receive(NetworkID id, NodeID node, out RelayPacket packet)
        {
            Queue<RelayPacket> inbox;
            packet = default(RelayPacket);
            return inboxes.TryGetValue((id, node), out inbox) && inbox.TryDequeue(out packet);
        }

        bool Linked(NetworkID id, NodeID from, NodeID to)
        {
            Room room;
            return rooms.TryGetValue(id, out room)
                && (from == room.host ? room.linkedPeers.Contains(to) : to == room.host && room.linkedPeers.Contains(from));
        }

        void Post(NetworkID id, NodeID to, NetworkEventType type, NodeID from, int channel = 0, byte[] data = null)
        {
            Queue<RelayPacket> inbox;
            if (inboxes.TryGetValue((id, to), out inbox))
                inbox.Enqueue(new RelayPacket { type = type, from = from, channel = channel, data = data });
        }
    }
}
