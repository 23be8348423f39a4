// Stands in for the game server's storage and rules: accounts, wallets, locations, matchmaking,
// tournaments, link codes, coin assistance, challenges. Everything lives in memory; callers lock it.
using System.Security.Cryptography;

record RequestStat(string path, int retries, float seconds);

class Account
{
    public string Username, Nickname, FacebookId;
    public decimal Coins;
    public int Experience;
    public List<long> ActiveItems = new();
    public DateTime? AssistanceDue;
    public Match Pending;
    public Card Card;

    public object Info => new { userId = Username, nickname = Nickname, facebookConnected = FacebookId != null };
    public object Rank(int awarded) => new { experience = Experience, level = 1 + Experience / 500, experienceAwarded = awarded };
}

class Card
{
    public long Id;
    public int Wins, Losses;
    public bool Claimable => Wins >= Store.MaxWins || Losses >= Store.MaxLosses;
    public object Info => new { id = Id, wins = Wins, losses = Losses, currentWinnings = Store.Coins(Store.TournamentFee * Wins), canWinningsBeClaimed = Claimable };
}

class Waiting
{
    public Account Account;
    public string Key;
    public int Location;
    public Card Card;
    public DateTime Seen;
}

class LinkCode
{
    public Account Owner;
    public DateTime Expires;
    public bool Used;
}

class Store
{
    public const decimal StartCredits = 500, TournamentFee = 100, FacebookAward = 1000, AssistanceAmount = 100, VideoAdAward = 50;
    public const int TournamentLocation = -42, TournamentId = 1, MaxWins = 3, MaxLosses = 3, TurnSeconds = 30, CodeLength = 6,
        QueueSeconds = 5, WinExperience = 100, LossExperience = 25;
    /// <summary>Location id and entry fee; the winner of a match takes both fees.</summary>
    static readonly Dictionary<int, decimal> fees = new() { [1] = 50, [2] = 200, [3] = 1000 };
    static readonly MatchState[] finalStates = { MatchState.FinishedSuccessfully, MatchState.FinishedByAutomata, MatchState.MasterForfeited,
        MatchState.ClientForfeited, MatchState.Unfinished, MatchState.CanceledBeforeStarting, MatchState.InternalError };

    public double AssistanceWaitSeconds = 60, CodeSeconds = 300;
    public string Name;
    readonly Dictionary<string, Account> users = new(), tokens = new();
    readonly Dictionary<string, string> passwords = new();
    readonly Dictionary<long, Match> matches = new();
    readonly Dictionary<string, LinkCode> codes = new();
    readonly List<Waiting> queue = new();
    public readonly List<RequestStat> Stats = new();
    long nextMatch = 1, nextCard = 1;
    int nextPlayer = 1;

    static DateTime Now => DateTime.UtcNow;
    public static object[] Coins(decimal amount) => new object[] { new { type = 0, amount } };
    public static bool Final(MatchState s) => finalStates.Contains(s);

    public bool Register(string username, string password)
    {
        if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password) || users.ContainsKey(username)) return false;
        users[username] = new Account { Username = username, Nickname = "Player " + nextPlayer++, Coins = StartCredits };
        passwords[username] = password;
        return true;
    }

    public string Login(string username, string password)
    {
        if (username == null || !users.TryGetValue(username, out var a) || passwords[username] != password) return null;
        string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(24));
        tokens[token] = a;
        return token;
    }

    public Account FromToken(string header)
    {
        if (header == null || !header.StartsWith("Bearer ")) return null;
        return tokens.GetValueOrDefault(header.Substring(7));
    }

    public object Settings() => new { serverName = Name, linkDeviceCodeLength = CodeLength, videoAdAwardAmount = VideoAdAward,
        coinAssistanceWaitingSeconds = AssistanceWaitSeconds };

    public object Locations() => fees.Select(f => new { id = f.Key, entryFee = Coins(f.Value), playerAmount = PlayerAmount(f.Key) })
        .Append(new { id = TournamentLocation, entryFee = Coins(TournamentFee), playerAmount = PlayerAmount(TournamentLocation) });

    int PlayerAmount(int location) => queue.Count(w => w.Location == location && (Now - w.Seen).TotalSeconds < QueueSeconds)
        + 2 * matches.Values.Count(m => m.Location == location && !Final(m.State));

    // ---- matchmaking and matches ----

    static object StartInfo(long id, bool isServer = false, string password = "") =>
        new { isServer, matchId = id, gameName = id > 0 ? "pool" + id : "", password, experimentalVersion = 3 };

    static object StartInfo(Match m, Account a) => StartInfo(m.Id, m.Players[0] == a, m.Password);

    Match NewMatch(Account host, Account client, int location)
    {
        var m = new Match { Id = nextMatch++, Location = location, Password = Convert.ToHexString(RandomNumberGenerator.GetBytes(6)) };
        m.Players[0] = host;
        m.Players[1] = client;
        matches[m.Id] = m;
        return m;
    }

    /// <summary>
    /// One poll of a player looking for a match. Match id 0 means "still waiting, ask again"; negative ids are errors
    /// (-3 cannot afford, -2 wrong location or card). Two waiting players at one location are paired, the one who
    /// waited longer hosts, and both pay the entry fee.
    /// </summary>
    public object RequestMatch(Account a, int location, long cardId)
    {
        if (a.Pending != null)
        {
            var p = a.Pending;
            a.Pending = null;
            return StartInfo(p, a);
        }
        decimal fee = 0;
        Card card = null;
        if (cardId > 0)
        {
            card = a.Card;
            if (card == null || card.Id != cardId || card.Claimable) return StartInfo(-2);
            location = TournamentLocation;
        }
        else if (!fees.TryGetValue(location, out fee)) return StartInfo(-2);
        if (a.Coins < fee)
        {
            queue.RemoveAll(w => w.Account == a);
            return StartInfo(-3);
        }
        queue.RemoveAll(w => (Now - w.Seen).TotalSeconds > QueueSeconds);
        string key = card != null ? "tournament" : "location" + location;
        var other = queue.FirstOrDefault(w => w.Key == key && w.Account != a && w.Account.Coins >= fee);
        if (other == null)
        {
            var mine = queue.Find(w => w.Account == a);
            if (mine == null) queue.Add(mine = new Waiting { Account = a });
            mine.Key = key;
            mine.Location = location;
            mine.Card = card;
            mine.Seen = Now;
            return StartInfo(0);
        }
        queue.RemoveAll(w => w == other || w.Account == a);
        var m = NewMatch(other.Account, a, location);
        m.Fee = fee;
        m.Cards[0] = other.Card;
        m.Cards[1] = card;
        other.Account.Coins -= fee;
        a.Coins -= fee;
        other.Account.Pending = m;
        return StartInfo(m, a);
    }

    public Match FindMatch(long id, Account a, out int side)
    {
        side = -1;
        if (!matches.TryGetValue(id, out var m)) return null;
        side = Array.IndexOf(m.Players, a);
        return side < 0 ? null : m;
    }

    public object Opponent(Match m, int side) => new { opponentNickname = m.Players[1 - side].Nickname };

    /// <summary>The first report decides: the winner takes the pot, both get experience, tournament cards move.</summary>
    public int Result(Match m, bool serverWon)
    {
        if (m.Winner >= 0) return (int)m.State;
        m.Winner = serverWon ? 0 : 1;
        m.Players[m.Winner].Coins += m.Fee * 2;
        for (int i = 0; i < 2; i++)
        {
            m.Experience[i] = i == m.Winner ? WinExperience : LossExperience;
            m.Players[i].Experience += m.Experience[i];
            if (m.Cards[i] != null)
            {
                if (i == m.Winner) m.Cards[i].Wins++;
                else m.Cards[i].Losses++;
            }
        }
        if (m.State != MatchState.MasterForfeited && m.State != MatchState.ClientForfeited) m.State = MatchState.FinishedSuccessfully;
        return (int)m.State;
    }

    public object Progress(Match m, int side) => m.Players[side].Rank(m.Winner < 0 ? 0 : m.Experience[side]);

    // ---- challenges ----

    public object Challenge(Account a, string opponent)
    {
        var other = users.GetValueOrDefault(opponent) ?? users.Values.FirstOrDefault(u => u.Nickname == opponent);
        if (other == null || other == a) return Results.NotFound();
        return new { matchId = NewMatch(a, other, 0).Id };
    }

    public int AcceptChallenge(Match m, int side)
    {
        if (side == 1 && m.State == MatchState.Created) m.State = MatchState.ChallengeAccepted;
        return (int)m.State;
    }

    public object ChallengeInfo(long id, Account a)
    {
        var m = FindMatch(id, a, out _);
        if (m == null) return StartInfo(-1);
        return m.State == MatchState.Created ? StartInfo(0) : StartInfo(m, a);
    }

    // ---- tournaments ----

    public object Tournaments() => new[] { new { id = TournamentId, participationFee = Coins(TournamentFee) } };

    public object Cards(Account a) => a.Card == null ? Array.Empty<object>() : new[] { a.Card.Info };

    public int RegisterTournament(Account a, long id)
    {
        if (id != TournamentId) return (int)TournamentRegisterStatus.NotFound;
        if (a.Card != null) return (int)TournamentRegisterStatus.AlreadyRegistered;
        if (a.Coins < TournamentFee) return (int)TournamentRegisterStatus.CannotAfford;
        a.Coins -= TournamentFee;
        a.Card = new Card { Id = nextCard++ };
        return (int)TournamentRegisterStatus.Success;
    }

    public object Claim(Account a, long cardId)
    {
        var status = a.Card == null || a.Card.Id != cardId ? TournamentRegisterStatus.NotFound
            : !a.Card.Claimable ? TournamentRegisterStatus.NotClaimable : TournamentRegisterStatus.Success;
        if (status != TournamentRegisterStatus.Success) return new { state = (int)status, winnings = Array.Empty<object>() };
        decimal amount = TournamentFee * a.Card.Wins;
        a.Coins += amount;
        a.Card = null;
        return new { state = (int)status, winnings = Coins(amount) };
    }

    // ---- coin assistance, Facebook, items ----

    /// <summary>Pays a due assistance and tells whether one is on its way.</summary>
    public object Assistance(Account a, bool request)
    {
        decimal redeemed = 0;
        if (a.AssistanceDue != null && Now >= a.AssistanceDue)
        {
            a.Coins += AssistanceAmount;
            a.AssistanceDue = null;
            redeemed = AssistanceAmount;
        }
        if (request && a.AssistanceDue == null && redeemed == 0 && a.Coins < fees.Values.Min())
            a.AssistanceDue = Now.AddSeconds(AssistanceWaitSeconds);
        return new
        {
            isComing = a.AssistanceDue != null,
            secondsUntil = a.AssistanceDue == null ? 0 : Math.Max(0, (a.AssistanceDue.Value - Now).TotalSeconds),
            redeemed = redeemed > 0 ? new { type = 0, amount = redeemed } : null
        };
    }

    public object Facebook(Account a, string userId)
    {
        if (a.FacebookId == null && !string.IsNullOrEmpty(userId) && !users.Values.Any(u => u.FacebookId == userId))
        {
            a.FacebookId = userId;
            a.Coins += FacebookAward;
        }
        return a.Info;
    }

    public object ActiveItems(Account a) => a.ActiveItems.Select(id => new { id, name = "item" + id });

    public object SetActiveItems(Account a, List<long> ids)
    {
        a.ActiveItems = ids;
        return ActiveItems(a);
    }

    public object Inventory(Account a) => new { credits = Coins(a.Coins), items = Array.Empty<object>() };

    public static object Catalogue() => new[]
    {
        new { id = "coins_small", cost = 0.99m, currencySymbol = "$", consumable = true },
        new { id = "coins_large", cost = 4.99m, currencySymbol = "$", consumable = true },
        new { id = "cue_gold", cost = 2.99m, currencySymbol = "$", consumable = false },
    };

    // ---- device linking ----

    public object CreateCode(Account a)
    {
        string code;
        do code = RandomNumberGenerator.GetString("abcdefghijklmnopqrstuvwxyz0123456789", CodeLength);
        while (codes.ContainsKey(code));
        codes[code] = new LinkCode { Owner = a, Expires = Now.AddSeconds(CodeSeconds) };
        return new { code };
    }

    public int CodeStatus(Account a, string code)
    {
        if (!codes.TryGetValue(code.ToLowerInvariant(), out var c) || c.Owner != a) return (int)LinkingStatus.Failed;
        return (int)(c.Used ? LinkingStatus.Success : Now > c.Expires ? LinkingStatus.CodeExpired : LinkingStatus.Pending);
    }

    /// <summary>The caller's logins (username and tokens) now open the code owner's account.</summary>
    public int Link(Account a, string code)
    {
        if (!codes.TryGetValue(code.ToLowerInvariant(), out var c) || c.Used) return (int)LinkingStatus.Failed;
        if (Now > c.Expires) return (int)LinkingStatus.CodeExpired;
        if (c.Owner == a) return (int)LinkingStatus.FailedAlreadyLinkedAccounts;
        c.Used = true;
        foreach (var map in new[] { users, tokens })
            foreach (var key in map.Where(kv => kv.Value == a).Select(kv => kv.Key).ToList())
                map[key] = c.Owner;
        return (int)LinkingStatus.Success;
    }
}
