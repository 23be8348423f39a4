// Stands in for UnityEngine.Networking.ConnectionConfig, QosType and HostTopology (UNET transport setup).
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    /// <summary>Only the kind the game uses; the value is UNET's.</summary>
    public enum QosType
    {
        UnreliableFragmented = 1,
    }

    /// <summary>Timeouts in milliseconds, with UNET's defaults.</summary>
    public class ConnectionConfig
    {
        public uint ConnectTimeout = 2000;
        public uint DisconnectTimeout = 2000;
        public uint MinUpdateTimeout = 10;
        public uint PingTimeout = 500;
        public uint ReducedPingTimeout = 100;
        public uint ResendTimeout = 1200;
        public byte MaxConnectionAttempt = 10;

        readonly List<QosType> channels = new List<QosType>();

        public int ChannelCount { get { return channels.Count; } }

        /// <summary>Returns the new channel's id.</summary>
        public byte AddChannel(QosType value)
        {
            channels.Add(value);
            return (byte)(channels.Count - 1);
        }
    }

    public class HostTopology
    {
        public HostTopology(ConnectionConfig defaultConfig, int maxDefaultConnections)
        {
            DefaultConfig = defaultConfig;
            MaxDefaultConnections = maxDefaultConnections;
        }

        public ConnectionConfig DefaultConfig { get; private set; }
        public int MaxDefaultConnections { get; private set; }
    }
}
