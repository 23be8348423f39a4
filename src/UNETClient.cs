/*
 * Wraps Unity's low-level NetworkTransport for one relay-backed connection. SetupHost opens a host
 * socket with one unreliable fragmented channel. Send queues outgoing messages, and SendUpdate
 * flushes them once a connection exists. CheckMessages drains relay and host events and hands each
 * game packet to a callback. Every packet is a short message type followed by the body, and both
 * directions are logged in the sibling NetworkStats. hostId and connectionId use -1 for none and
 * are reset on disconnects and errors.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using System.Linq;
using System;

public class UNETClient : MonoBehaviour
{
    //Connection stuff
    public int hostId { get; private set; }
    /// <summary>
    /// Stays -1 until a ConnectEvent arrives. SendUpdate keeps queued messages while it is -1.
    /// </summary>
    int connectionId = -1;
    NetworkWriter writer;
    NetworkReader reader;
    /// <summary>
    /// Size of the receive buffer passed to every ReceiveFromHost call.
    /// </summary>
    public const int MaxMessageSize = 65535;
    byte[] receiveBuffer;
    int unreliableChannelId;

    /// <summary>
    /// Reset on each connect, so the first data packet of each connection raises MatchConnectUNET
    /// once.
    /// </summary>
    bool firstPacketArrived = false;

    //Debug stuff
    NetworkStats stats;

    /// <summary>
    /// Outgoing queue in send order. An entry leaves only after a successful send.
    /// </summary>
    List<MessageTyped> messages = new List<MessageTyped>(10);

    IBufferedClient bufferedClient;

    /// <summary>
    /// Must run before SetupHost or any send, because it creates the writer and the receive buffer.
    /// </summary>
    void Start()
    {
        hostId = -1;
        writer = new NetworkWriter();
        receiveBuffer = new byte[MaxMessageSize];

        stats = GetComponent<NetworkStats>();

        bufferedClient = GetComponent<IBufferedClient>();
    }

    bool SendMsg(MessageTyped msg)
    {
        // One writer is reused for every message: SeekZero rewinds it, and only the first Position
        // bytes of AsArray are sent.
        writer.SeekZero();

        writer.Write(msg.messageType);
        msg.Serialize(writer);
        byte error;
        NetworkTransport.Send(hostId, connectionId, unreliableChannelId, writer.AsArray(), writer.Position, out error);

        // Only successful sends are logged to stats, and the logged length includes the 2-byte
        // type header.
        bool result = MatchConnector.CheckErrors(error, "Error while sending message: ");

        if(result)
            stats.AddToStats(msg.messageType, unreliableChannelId, writer.Position, true);

        return result;
    }

    public void Send(MessageTyped msg)
    {
        messages.Add(msg);
    }

    public void SendUpdate()
    {
        if (connectionId == -1)
            return;

        // Sends from the front, in order. On the first failure it stops and keeps that message and
        // the rest for the next call. For example, a queue of A, B, C where B fails leaves B, C.
        while (messages.Count > 0)
        {
            var msg = messages.First();
            if (SendMsg(msg))
            {
                messages.RemoveAt(0);
            }
            else
            {
                break;
            }
        }
    }

    HostTopology GetTopology()
    {
        var conf = new ConnectionConfig();
        // Connection attempts are capped at two. The other timeouts keep their defaults and are
        // only logged.
        conf.MaxConnectionAttempt = 2;
        Debug.Log("ConnectTimeout: " + conf.ConnectTimeout + " DisconnectTimeout: " + conf.DisconnectTimeout + 
            " MinUpdateTimeout: " + conf.MinUpdateTimeout + " PingTimeout: " + conf.PingTimeout + " ReducedPingTimeout: "
            + conf.ReducedPingTimeout + " ResendTimeout: " + conf.ResendTimeout);

        unreliableChannelId = conf.AddChannel(QosType.UnreliableFragmented);

        // The host accepts up to 10 connections.
        return new HostTopology(conf, 10);
    }
    
    public int SetupHost(bool server)
    {
        // While a host is open, repeat calls return the existing id without reinitialising.
        if (hostId == -1)
        {
            NetworkTransport.Init();
            hostId = NetworkTransport.AddHost(GetTopology());
            firstPacketArrived = false;
        }

        return hostId;
    }

    public bool Initialized()
    {
        return hostId != -1;
    }

    public void CheckMessages(Action<short, NetworkReaderMessage> notifyFunc)
    {
        if (hostId == -1)
            return;

        NetworkEventType recData;
        int connectionIdTemp, channelId, dataSize;
        byte error;
        
        // Relay events are polled once per call, before draining the host's queue. A relay error
        // ends the call at once.
        recData = NetworkTransport.ReceiveRelayEventFromHost(hostId, out error);
        if (error != (byte)NetworkError.Ok)
        {
            Debug.Log("Error while receiving message from relay: " + (NetworkError)error);
            notifyFunc(PoolMsgType.RelayError, null);

            return;
        }
        if (recData == NetworkEventType.ConnectEvent)
        {
            Debug.Log("Relay server connected");
            firstPacketArrived = false;
        }
        if (recData == NetworkEventType.DisconnectEvent)
        {
            Debug.Log("Relay server disconnected");
            // Losing the relay clears the match connection, but the host stays open, so the drain
            // loop below still runs.
            connectionId = -1;
            notifyFunc(PoolMsgType.RelayDisconnect, null);
        }
        if (hostId == -1)
            return;

        // Drains events until the queue is empty or a disconnect is seen, so one call can deliver
        // several packets.
        do
        {
            recData = NetworkTransport.ReceiveFromHost(hostId, out connectionIdTemp, out channelId, receiveBuffer, receiveBuffer.Length, out dataSize, out error);
            if (error != (byte)NetworkError.Ok)
            {
                Debug.LogWarning("Error while receiving network message: " + (NetworkError)error);
                // A receive error counts as losing the connection and stops the draining.
                connectionId = -1;
                notifyFunc(PoolMsgType.MatchError, null);
                break;
            }
            switch (recData)
            {
                case NetworkEventType.ConnectEvent:
                    Debug.Log("Connected through relay, ConnectionID:" + connectionIdTemp + " ChannelID:" + channelId);
                    connectionId = connectionIdTemp;
                    firstPacketArrived = false;
                    // Sends a KeepAlive signal through the buffered client as soon as the
                    // connection opens.
                    bufferedClient.SendUnreliable(new SignalMessage() { messageType = PoolMsgType.KeepAlive });
                    break;

                case NetworkEventType.DataEvent:
                    if (!firstPacketArrived)
                    {
                        firstPacketArrived = true;
                        notifyFunc(PoolMsgType.MatchConnectUNET, null);
                    }

                    // The reader starts at the start of the buffer, so its first two bytes are the
                    // type that SendMsg wrote.
                    reader = new NetworkReader(receiveBuffer);
                    short rcvMsgType = reader.ReadInt16();

                    // Received lengths are whole packet sizes with the header included, matching
                    // what SendMsg records.
                    stats.AddToStats(rcvMsgType, channelId, dataSize, false);

                    if (rcvMsgType == PoolMsgType.KeepAlive)
                        break;

                    var msg = new NetworkReaderMessage(reader);
                    // The callback gets the reader just past the type, ready for ReadMessage.
                    notifyFunc(rcvMsgType, msg);
                    break;

                case NetworkEventType.DisconnectEvent:
                    Debug.Log("Connection disconnected, ConnectionID:" + connectionIdTemp);
                    connectionId = -1;
                    notifyFunc(PoolMsgType.MatchDisconnect, null);
                    break;
            }
        }
        while (recData != NetworkEventType.Nothing && recData != NetworkEventType.DisconnectEvent);
    }

    public void Disconnect()
    {
        // With no host or no connection, it only logs a warning.
        if (hostId == -1)
        {
            Debug.LogWarning("Asked to disconnect, but no open socket");
            return;
        }

        if (connectionId == -1)
        {
            Debug.LogWarning("Asked to disconnect, but no open connection");
            return;
        }
        Debug.Log("Disconnecting " + connectionId);
        byte error;
        NetworkTransport.Disconnect(hostId, connectionId, out error);
        // connectionId is cleared even if the transport reports an error.
        connectionId = -1;
 
        MatchConnector.CheckErrors(error, "Error while disconnecting: ");
    }

    public void DisconnectNetworkHost()
    {
        if (hostId == -1)
        {
            Debug.LogWarning("Asked to disconnect host, but no open socket");
            return;
        }

        byte error;
        NetworkTransport.DisconnectNetworkHost(hostId, out error);
        // hostId is cleared even if the call fails, so a later SetupHost reinitialises the
        // transport.
        hostId = -1;

        MatchConnector.CheckErrors(error, "Error while disconnecting host: ");
    }
}
