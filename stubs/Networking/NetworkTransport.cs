// Stands in for UnityEngine.Networking.NetworkTransport (UNET's low-level transport), used here only
// through the relay: a host either serves a match (ConnectAsNetworkHost) or links to its host
// (ConnectToNetworkPeer), and its events come from the relay behind IRelay.
using System;
using System.Collections.Generic;
using System.Net.Http;
using UnityEngine.Networking.Types;

namespace UnityEngine.Networking
{
    public enum NetworkEventType
    {
        DataEvent = 0,
        ConnectEvent = 1,
        DisconnectEvent = 2,
        Nothing = 3,
    }

    public enum NetworkError
    {
        Ok = 0,
        WrongHost = 1,
        WrongConnection = 2,
        WrongChannel = 3,
        Timeout = 6,
        MessageToLong = 7,
        WrongOperation = 8,
    }

    public static class NetworkTransport
    {
        class Host
        {
            public HostTopology topology;
            public bool online;
            public bool relayConnectPending;
            public NetworkID network;
            public NodeID node;
            public readonly Dictionary<int, NodeID> connections = new Dictionary<int, NodeID>();
            public int nextConnection = 1;
        }

        static readonly Dictionary<int, Host> hosts = new Dictionary<int, Host>();
        static int nextHostId;

        /// <summary>
        /// Does nothing in this stub, unlike UNET, where Init sets up the transport layer and has
        /// to be called before AddHost.
        /// </summary>
        public static void Init() { }

        /// <summary>Closes every host and its connections.</summary>
        public static void Shutdown()
        {
            foreach (Host host in hosts.Values)
                GoOffline(host);
            hosts.Clear();
        }

        public static int AddHost(HostTopology topology)
        {
            hosts[nextHostId] = new Host { topology = topology };
            return nextHostId++;
        }

        /// <summary>Serves the match; the relay's Connect arrives through ReceiveRelayEventFromHost.</summary>
        public static void ConnectAsNetworkHost(int hostId, string address, int port, NetworkID network,
            SourceID source, NodeID node, out byte error)
        {
            NodeID hostNode;
            // The address, port and source arguments are ignored here: the match is served through
            // IRelay.Current, whereas UNET connects to the relay server at the given address and
            // port.
            Host host = Find(hostId, out error);
            if (host != null && GoOnline(host, network, node, true, out hostNode, out error))
                host.relayConnectPending = true;
        }

        /// <summary>Links to the match's host; a ConnectEvent follows on success. Returns the connection id.</summary>
        public static int ConnectToNetworkPeer(int hostId, string address, int port, int exceptionConnectionId,
            int relaySlotId, NetworkID network, SourceID source, NodeID node, out byte error)
        {
            NodeID hostNode;
            // The address, port, exceptionConnectionId, relaySlotId and source arguments are not
            // used here: the link goes through IRelay.Current, whereas UNET reaches the relay
            // server at the given address and port.
            Host host = Find(hostId, out error);
            if (host == null || !GoOnline(host, network, node, false, out hostNode, out error))
                return 0;
            return ConnectionTo(host, hostNode, true);
        }

        public static NetworkEventType ReceiveRelayEventFromHost(int hostId, out byte error)
        {
            Host host = Find(hostId, out error);
            if (host == null || !host.relayConnectPending)
                return NetworkEventType.Nothing;
            host.relayConnectPending = false;
            return NetworkEventType.ConnectEvent;
        }

        /// <summary>Next event of the host; data is copied into buffer.</summary>
        public static NetworkEventType ReceiveFromHost(int hostId, out int connectionId, out int channelId,
            byte[] buffer, int bufferSize, out int receivedSize, out byte error)
        {
            connectionId = channelId = receivedSize = 0;
            Host host = Find(hostId, out error);
            RelayPacket packet;
            while (host != null && host.online && Receive(host, out packet, out error))
            {
                bool isNew = packet.type == NetworkEventType.ConnectEvent;
                connectionId = ConnectionTo(host, packet.from, isNew);
                if (connectionId == 0)
                {
                    if (isNew) // no room for another connection: refuse it
                        IRelay.Current.Disconnect(host.network, host.node, packet.from);
                    continue;
                }
                if (packet.type == NetworkEventType.DisconnectEvent)
                    host.connections.Remove(connectionId);
                if (packet.type == NetworkEventType.DataEvent)
                {
                    channelId = packet.channel;
                    if (packet.data.Length > bufferSize)
                    {
                        error = (byte)NetworkError.MessageToLong;
                        return packet.type;
                    }
                    Array.Copy(packet.data, buffer, packet.data.Length);
                    receivedSize = packet.data.Length;
                }
                return packet.type;
            }
            return NetworkEventType.Nothing;
        }

        public static bool Send(int hostId, int connectionId, int channelId, byte[] buffer, int size, out byte error)
        {
            Host host = Find(hostId, out error);
            NodeID to;
            if (host == null)
                return false;
            if (!host.connections.TryGetValue(connectionId, out to))
                error = (byte)NetworkError.WrongConnection;
            else if (channelId < 0 || channelId >= host.topology.DefaultConfig.ChannelCount)
                error = (byte)NetworkError.WrongChannel;
            else
                IRelay.Current.Send(host.network, host.node, to, channelId, buffer.AsSpan(0, size).ToArray());
            return error == (byte)NetworkError.Ok;
        }

        public static bool Disconnect(int hostId, int connectionId, out byte error)
        {
            Host host = Find(hostId, out error);
            NodeID to;
            if (host == null)
                return false;
            if (!host.connections.Remove(connectionId, out to))
            {
                error = (byte)NetworkError.WrongConnection;
                return false;
            }
            IRelay.Current.Disconnect(host.network, host.node, to);
            return true;
        }

        /// <summary>Closes the host and all its connections; the id is no longer valid.</summary>
        public static void DisconnectNetworkHost(int hostId, out byte error)
        {
            Host host = Find(hostId, out error);
            if (host == null)
                return;
            GoOffline(host);
            hosts.Remove(hostId);
        }

        static Host Find(int hostId, out byte error)
        {
            Host host;
            bool found = hosts.TryGetValue(hostId, out host);
            error = (byte)(found ? NetworkError.Ok : NetworkError.WrongHost);
            return host;
        }

        /// <summary>Uses the access token stored for the match; a host joins one match at a time.</summary>
        static bool GoOnline(Host host, NetworkID network, NodeID node, bool asHost, out NodeID hostNode, out byte error)
        {
            if (host.online && (host.network != network || host.node != node))
                GoOffline(host);
            try
            {
                error = (byte)IRelay.Current.Open(network, node, Utility.GetAccessTokenForNetwork(network), asHost, out hostNode);
            }
            catch (HttpRequestException) // the relay cannot be reached
            {
                hostNode = default(NodeID);
                error = (byte)NetworkError.Timeout;
            }
            if (error != (byte)NetworkError.Ok)
                return false;
            host.online = true;
            host.network = network;
            host.node = node;
            return true;
        }

        /// <summary>
        /// The relay's next event for the host. A relay that cannot be reached ends the host's links:
        /// false with a Timeout error, as the engine reports links that timed out.
        /// </summary>
        static bool Receive(Host host, out RelayPacket packet, out byte error)
        {
            error = (byte)NetworkError.Ok;
            try
            {
                return IRelay.Current.Receive(host.network, host.node, out packet);
            }
            catch (HttpRequestException)
            {
                packet = default(RelayPacket);
                error = (byte)NetworkError.Timeout;
                host.online = false;
                host.connections.Clear();
                return false;
            }
        }

        static void GoOffline(Host host)
        {
            if (host.online)
                IRelay.Current.Close(host.network, host.node);
            host.online = false;
            host.relayConnectPending = false;
            host.connections.Clear();
        }

        /// <summary>The connection id for a node, made anew if create is set and there is room; 0 if none.</summary>
        static int ConnectionTo(Host host, NodeID node, bool create)
        {
            foreach (var pair in host.connections)
                if (pair.Value == node)
                    return pair.Key;
            if (!create || host.connections.Count >= host.topology.MaxDefaultConnections)
                return 0;
            host.connections[host.nextConnection] = node;
            return host.nextConnection++;
        }
    }
}
