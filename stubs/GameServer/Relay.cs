// Stands in for the engine maker's matchmaker and relay service (UNET's), which this process also plays
// beside the game server: rooms with their access tokens, one host and its linked peers per room, and
// the events waiting for each node, all in memory. The engine stand-in's HttpRelay is its client.
using System.Security.Cryptography;

static class Relay
{
    // NetworkEventType and NetworkError values of the engine's transport
    const int DataEvent = 0, ConnectEvent = 1, DisconnectEvent = 2;
    const int Ok = 0, Timeout = 6, WrongOperation = 8;

    /// <summary>A node that has not asked for its events this long is taken off line, as a dead one is.</summary>
    static readonly TimeSpan silentLimit = TimeSpan.FromSeconds(10);

    record Packet(int type, ushort from, int channel, byte[] data);

    class Room
    {
        public string Name, Password;
        public bool Advertise, HostOnline;
        public ushort Host, NextNode = 1;
        public readonly HashSet<string> Tokens = new();
        public readonly HashSet<ushort> Peers = new();
    }

    class Node
    {
        public readonly Queue<Packet> Inbox = new();
        public DateTime Seen = DateTime.UtcNow;
    }

    static readonly object gate = new();
    static readonly Dictionary<ulong, Room> rooms = new();
    static readonly Dictionary<(ulong, ushort), Node> nodes = new();

    public static void Map(WebApplication app)
    {
        app.MapPost("/relay/matches", (string name, bool advertise, string password) => Locked(() => Create(name, advertise, password)));
        app.MapPost("/relay/matches/{id}/join", (ulong id, string password) => Locked(() =>
        {
            string failure = !rooms.TryGetValue(id, out var room) ? "Match not found"
                : room.Password != (password ?? "") ? "Wrong password" : null;
            return failure == null ? Admit(id, room) : new { failure };
        }));
        app.MapGet("/relay/matches", (string name, bool hidePrivate) => Locked(() => rooms
            .Where(r => r.Value.Advertise && r.Value.Name.Contains(name ?? "") && !(hidePrivate && r.Value.Password.Length > 0))
            .Select(r => new { name = r.Value.Name, networkId = r.Key }).ToList()));
        app.MapDelete("/relay/matches/{id}", (ulong id) => Locked(() => new { destroyed = Destroy(id) }));
        app.MapPost("/relay/matches/{id}/nodes/{node}/open", (ulong id, ushort node, string token, bool asHost) =>
            Locked(() => Open(id, node, token, asHost)));
        app.MapPost("/relay/matches/{id}/nodes/{node}/send", async (HttpContext c, ulong id, ushort node, ushort to, int channel) =>
        {
            var body = new MemoryStream();
            await c.Request.Body.CopyToAsync(body);
            return Locked(() => Send(id, node, to, channel, body.ToArray()));
        });
        app.MapPost("/relay/matches/{id}/nodes/{node}/disconnect", (ulong id, ushort node, ushort to) => Locked(() => Disconnect(id, node, to)));
        app.MapPost("/relay/matches/{id}/nodes/{node}/close", (ulong id, ushort node) => Locked(() => Close(id, node)));
        app.MapGet("/relay/matches/{id}/nodes/{node}/packets", (ulong id, ushort node) => Locked(() =>
        {
            if (!nodes.TryGetValue((id, node), out var n)) return new List<Packet>();
            n.Seen = DateTime.UtcNow;
            var packets = n.Inbox.ToList();
            n.Inbox.Clear();
            return packets;
        }));
    }

    /// <summary>Runs a request under the lock, after dropping the nodes that went silent.</summary>
    static IResult Locked(Func<object> f)
    {
        lock (gate)
        {
            foreach (var key in nodes.Where(n => DateTime.UtcNow - n.Value.Seen > silentLimit).Select(n => n.Key).ToList())
                Close(key.Item1, key.Item2);
            return Results.Json(f());
        }
    }

    /// <summary>A new node of the room and a new token for it.</summary>
    static object Admit(ulong id, Room room)
    {
        ushort node = room.NextNode++;
        string token = Convert.ToBase64String(RandomNumberGenerator.GetBytes(64));
        room.Tokens.Add(token);
        return new { networkId = id, nodeId = node, token };
    }

    static object Create(string name, bool advertise, string password)
    {
        ulong id;
        do id = (ulong)Random.Shared.NextInt64(1, long.MaxValue);
        while (rooms.ContainsKey(id));
        var room = rooms[id] = new Room { Name = name ?? "", Advertise = advertise, Password = password ?? "" };
        room.Host = room.NextNode;
        return Admit(id, room);
    }

    static bool Destroy(ulong id)
    {
        if (!rooms.TryGetValue(id, out var room)) return false;
        foreach (ushort peer in room.Peers)
        {
            Post(id, peer, DisconnectEvent, room.Host);
            Post(id, room.Host, DisconnectEvent, peer);
        }
        rooms.Remove(id);
        return true;
    }

    /// <summary>Any token of the room will do; a peer links to the online host at once and both hear of it.</summary>
    static object Open(ulong id, ushort node, string token, bool asHost)
    {
        if (!rooms.TryGetValue(id, out var room)) return new { error = Timeout };
        if (token == null || !room.Tokens.Contains(token) || asHost != (node == room.Host)) return new { error = WrongOperation };
        if (!asHost && !room.HostOnline) return new { error = Timeout };
        if (!nodes.ContainsKey((id, node))) nodes[(id, node)] = new Node();
        if (asHost)
        {
            room.HostOnline = true;
        }
        else
        {
            room.Peers.Add(node);
            Post(id, room.Host, ConnectEvent, node);
            Post(id, node, ConnectEvent, room.Host);
        }
        return new { error = Ok, hostNode = room.Host };
    }

    static object Send(ulong id, ushort from, ushort to, int channel, byte[] data)
    {
        if (Linked(id, from, to)) Post(id, to, DataEvent, from, channel, data);
        return new { };
    }

    static object Disconnect(ulong id, ushort from, ushort to)
    {
        if (!Linked(id, from, to)) return new { };
        var room = rooms[id];
        room.Peers.Remove(from == room.Host ? to : from);
        Post(id, to, DisconnectEvent, from);
        return new { };
    }

    /// <summary>A leaving host ends the match for everyone.</summary>
    static object Close(ulong id, ushort node)
    {
        if (rooms.TryGetValue(id, out var room))
        {
            if (node == room.Host && room.HostOnline) Destroy(id);
            else Disconnect(id, node, room.Host);
        }
        nodes.Remove((id, node));
        return new { };
    }

    static bool Linked(ulong id, ushort from, ushort to) => rooms.TryGetValue(id, out var room)
        && (from == room.Host ? room.Peers.Contains(to) : to == room.Host && room.Peers.Contains(from));

    static void Post(ulong id, ushort to, int type, ushort from, int channel = 0, byte[] data = null)
    {
        if (nodes.TryGetValue((id, to), out var n)) n.Inbox.Enqueue(new Packet(type, from, channel, data));
    }
}
