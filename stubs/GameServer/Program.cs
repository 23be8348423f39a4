// Stands in for the game's online server: an in-memory HTTP server on 127.0.0.1.
// Usage: GameServer [port = 5080] [coin assistance waiting seconds = 60] [link code lifetime seconds = 300]
using System.Globalization;
using System.Text.Json;

int port = args.Length > 0 ? int.Parse(args[0]) : 5080;
var store = new Store { Name = "local:" + port };
if (args.Length > 1) store.AssistanceWaitSeconds = double.Parse(args[1], CultureInfo.InvariantCulture);
if (args.Length > 2) store.CodeSeconds = double.Parse(args[2], CultureInfo.InvariantCulture);

var builder = WebApplication.CreateSlimBuilder();
builder.WebHost.UseUrls("http://127.0.0.1:" + port);
builder.Logging.ClearProviders();
var app = builder.Build();
var json = new JsonSerializerOptions(JsonSerializerDefaults.Web);

IResult Answer(object r) => r as IResult ?? Results.Json(r, json);

IResult Auth(HttpContext c, Func<Account, object> f)
{
    lock (store)
    {
        var a = store.FromToken(c.Request.Headers.Authorization);
        return a == null ? Results.Unauthorized() : Answer(f(a));
    }
}

IResult InMatch(HttpContext c, long id, Func<Match, int, object> f) => Auth(c, a =>
{
    var m = store.FindMatch(id, a, out int side);
    return m == null ? Results.NotFound() : f(m, side);
});

object State(int state) => new { state };

async Task<IFormCollection> Form(HttpContext c) => c.Request.HasFormContentType ? await c.Request.ReadFormAsync() : FormCollection.Empty;

async Task<T> Body<T>(HttpContext c) => JsonSerializer.Deserialize<T>(await new StreamReader(c.Request.Body).ReadToEndAsync(), json);

// sign-in
app.MapGet("/api/ping", () => "pong");
app.MapPost("/api/account/register", async (HttpContext c) =>
{
    var f = await Form(c);
    lock (store) return store.Register(f["Username"], f["Password"]) ? Answer(new { registered = true }) : Results.BadRequest();
});
app.MapPost("/api/token", async (HttpContext c) =>
{
    var f = await Form(c);
    lock (store)
    {
        string token = f["grant_type"] == "password" ? store.Login(f["username"], f["password"]) : null;
        return token == null ? Results.BadRequest(new { error = "invalid_grant" }) : Answer(new { access_token = token, token_type = "bearer" });
    }
});
app.MapGet("/api/user", (HttpContext c) => Auth(c, a => a.Info));
app.MapPost("/api/user/nickname", (HttpContext c, string name) => Auth(c, a =>
{
    if (!string.IsNullOrWhiteSpace(name)) a.Nickname = name;
    return a.Info;
}));
app.MapGet("/api/wallet", (HttpContext c) => Auth(c, a => Store.Coins(a.Coins)));
app.MapGet("/api/inventory", (HttpContext c) => Auth(c, store.Inventory));
app.MapGet("/api/items/active", (HttpContext c) => Auth(c, store.ActiveItems));
app.MapPost("/api/items/active", async (HttpContext c) =>
{
    var ids = await Body<List<long>>(c);
    return Auth(c, a => store.SetActiveItems(a, ids));
});
app.MapGet("/api/rank", (HttpContext c) => Auth(c, a => a.Rank(0)));
app.MapGet("/api/settings", (HttpContext c) => Auth(c, a => store.Settings()));
app.MapPost("/api/stats", async (HttpContext c) =>
{
    var stats = await Body<List<RequestStat>>(c);
    return Auth(c, a =>
    {
        store.Stats.AddRange(stats);
        return new { count = store.Stats.Count };
    });
});
app.MapGet("/api/stats", (HttpContext c) => Auth(c, a => store.Stats.ToList()));

// shop, assistance, Facebook, device linking
app.MapGet("/api/locations", (HttpContext c) => Auth(c, a => store.Locations()));
app.MapGet("/api/iap", (HttpContext c) => Auth(c, a => Store.Catalogue()));
app.MapGet("/api/assistance", (HttpContext c) => Auth(c, a => store.Assistance(a, false)));
app.MapPost("/api/assistance", (HttpContext c) => Auth(c, a => store.Assistance(a, true)));
app.MapPost("/api/facebook", (HttpContext c, string userId, string accessToken) => Auth(c, a => store.Facebook(a, userId)));
app.MapPost("/api/link/code", (HttpContext c) => Auth(c, store.CreateCode));
app.MapGet("/api/link/code/{code}", (HttpContext c, string code) => Auth(c, a => State(store.CodeStatus(a, code))));
app.MapPost("/api/link/code/{code}", (HttpContext c, string code) => Auth(c, a => State(store.Link(a, code))));

// tournaments
app.MapGet("/api/tournaments", (HttpContext c) => Auth(c, a => store.Tournaments()));
app.MapGet("/api/tournaments/cards", (HttpContext c) => Auth(c, store.Cards));
app.MapPost("/api/tournaments/{id}/register", (HttpContext c, long id) => Auth(c, a => State(store.RegisterTournament(a, id))));
app.MapPost("/api/tournaments/cards/{id}/claim", (HttpContext c, long id) => Auth(c, a => store.Claim(a, id)));

// matches
app.MapPost("/api/match/request", (HttpContext c, int location, long card) => Auth(c, a => store.RequestMatch(a, location, card)));
app.MapGet("/api/match/{id}/state", (HttpContext c, long id) => InMatch(c, id, (m, s) => State((int)m.State)));
app.MapPost("/api/match/{id}/state", (HttpContext c, long id, int state) => InMatch(c, id, (m, s) => State(m.SetState((MatchState)state))));
app.MapPost("/api/match/{id}/networkid", (HttpContext c, long id, ulong value) => InMatch(c, id, (m, s) =>
{
    m.NetworkId = value;
    return State((int)m.State);
}));
app.MapPost("/api/match/{id}/reconnect", (HttpContext c, long id) => InMatch(c, id, (m, s) => State((int)m.State)));
app.MapGet("/api/match/{id}/opponent", (HttpContext c, long id) => InMatch(c, id, store.Opponent));
app.MapGet("/api/match/{id}/data", (HttpContext c, long id) => InMatch(c, id, (m, s) => m.Poll(s)));
app.MapPost("/api/match/{id}/data", async (HttpContext c, long id) =>
{
    string data = await Body<string>(c);
    return InMatch(c, id, (m, s) => State(m.Send(s, data)));
});
app.MapPost("/api/match/{id}/turn", async (HttpContext c, long id, short turn, float replaySeconds) =>
{
    string data = await Body<string>(c);
    return InMatch(c, id, (m, s) => State(m.Turn(s, data, turn, replaySeconds)));
});
app.MapPost("/api/match/{id}/timeout", (HttpContext c, long id, short turn) => InMatch(c, id, (m, s) => State(m.Timeout(turn))));
app.MapPost("/api/match/{id}/result", (HttpContext c, long id, bool serverWon) => InMatch(c, id, (m, s) => State(store.Result(m, serverWon))));
app.MapGet("/api/match/{id}/progress", (HttpContext c, long id) => InMatch(c, id, store.Progress));

// challenges
app.MapPost("/api/challenges", (HttpContext c, string opponent) => Auth(c, a => store.Challenge(a, opponent)));
app.MapPost("/api/challenges/{id}/accept", (HttpContext c, long id) => InMatch(c, id, (m, s) => State(store.AcceptChallenge(m, s))));
app.MapGet("/api/challenges/{id}", (HttpContext c, long id) => Auth(c, a => store.ChallengeInfo(id, a)));

Relay.Map(app); // the engine maker's matchmaker and relay service, played by this process too
Console.WriteLine("GameServer listening on http://127.0.0.1:" + port + "/");
app.Run();
