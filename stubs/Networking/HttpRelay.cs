// Stands in for the engine's link to the engine maker's matchmaker and relay service: that service is
// played by the game server stand-in process (routes under /relay/), so the hosts of two players, two
// processes, meet there. Calls are synchronous; a node's pending events come in one call.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using UnityEngine.Networking.Match;
using UnityEngine.Networking.Types;

namespace UnityEngine.Networking
{
    internal class HttpRelay : IRelay
    {
        class Admission { public ulong networkId; public ushort nodeId; public string token; public string failure; }
        class Listed { public string name; public ulong networkId; }
        class Opened { public int error; public ushort hostNode; }
        class Packet { public int type; public ushort from; public int channel; public byte[] data; }

        static readonly JsonSerializerOptions json = new JsonSerializerOptions(JsonSerializerDefaults.Web) { IncludeFields = true };

        readonly HttpClient http;
        readonly Dictionary<(NetworkID, NodeID), Queue<RelayPacket>> pending = new Dictionary<(NetworkID, NodeID), Queue<RelayPacket>>();

        /// <summary>The service at the game server stand-in's address, e.g. http://127.0.0.1:5080.</summary>
        public HttpRelay(string address)
        {
            http = new HttpClient { BaseAddress = new Uri(address.TrimEnd('/') + "/relay/") };
        }

        T Call<T>(HttpMethod method, string path, byte[] body = null)
        {
            using (var request = new HttpRequestMessage(method, path))
            {
                if (body != null)
                    request.Content = new ByteArrayContent(body);
                using (HttpResponseMessage response = http.Send(request))
                {
                    response.EnsureSuccessStatusCode();
                    return JsonSerializer.Deserialize<T>(response.Content.ReadAsStream(), json);
                }
            }
        }

        static string Q(string value)
        {
            return Uri.EscapeDataString(value ?? string.Empty);
        }

        static string NodePath(NetworkID id, NodeID node)
        {
            return "matches/" + (ulong)id + "/nodes/" + (ushort)node + "/";
        }

        MatchInfo Info(Admission a)
        {
            return new MatchInfo
            {
                address = http.BaseAddress.Host, port = http.BaseAddress.Port, networkId = (NetworkID)a.networkId,
                nodeId = (NodeID)a.nodeId, accessToken = new NetworkAccessToken(Convert.FromBase64String(a.token)),
            };
        }

        public MatchInfo CreateMatch(string name, bool advertise, string password)
        {
            return Info(Call<Admission>(HttpMethod.Post, "matches?name=" + Q(name) + "&advertise=" + advertise + "&password=" + Q(password)));
        }

        public MatchInfo JoinMatch(NetworkID id, string password, out string failure)
        {
            Admission a = Call<Admission>(HttpMethod.Post, "matches/" + (ulong)id + "/join?password=" + Q(password));
            failure = a.failure;
            return failure == null ? Info(a) : null;
        }

        public List<MatchInfoSnapshot> ListMatches(string nameFilter, bool hidePrivate)
        {
            return Call<List<Listed>>(HttpMethod.Get, "matches?name=" + Q(nameFilter) + "&hidePrivate=" + hidePrivate)
                .Select(m => new MatchInfoSnapshot { name = m.name, networkId = (NetworkID)m.networkId })
                .ToList();
        }

        public bool DestroyMatch(NetworkID id)
        {
            return Call<JsonElement>(HttpMethod.Delete, "matches/" + (ulong)id).GetProperty("destroyed").GetBoolean();
        }

        public NetworkError Open(NetworkID id, NodeID node, NetworkAccessToken token, bool asHost, out NodeID hostNode)
        {
            Opened o = Call<Opened>(HttpMethod.Post, NodePath(id, node) + "open?asHost=" + asHost
                + (token == null ? string.Empty : "&token=" + Q(token.GetByteString())));
            hostNode = (NodeID)o.hostNode;
            return (NetworkError)o.error;
        }

        public void Send(NetworkID id, NodeID from, NodeID to, int channel, byte[] data)
        {
            Call<JsonElement>(HttpMethod.Post, NodePath(id, from) + "send?to=" + (ushort)to + "&channel=" + channel, data);
        }

        public void Disconnect(NetworkID id, NodeID from, NodeID to)
        {
            Call<JsonElement>(HttpMethod.Post, NodePath(id, from) + "disconnect?to=" + (ushort)to);
        }

        public void Close(NetworkID id, NodeID node)
        {
            pending.Remove((id, node));
            Call<JsonElement>(HttpMethod.Post, NodePath(id, node) + "close");
        }

        /// <summary>Hands out the events fetched last; asks the service for more only when none are left.</summary>
        public bool Receive(NetworkID id, NodeID node, out RelayPacket packet)
        {
            Queue<RelayPacket> queue;
            if (!pending.TryGetValue((id, node), out queue) || queue.Count == 0)
            {
                queue = new Queue<RelayPacket>(Call<List<Packet>>(HttpMethod.Get, NodePath(id, node) + "packets")
                    .Select(p => new RelayPacket { type = (NetworkEventType)p.type, from = (NodeID)p.from, channel = p.channel, data = p.data }));
                pending[(id, node)] = queue;
            }
            return queue.TryDequeue(out packet);
        }
    }
}
