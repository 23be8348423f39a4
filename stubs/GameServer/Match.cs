// Stands in for one match on the game server: its state, the message relay between the two sides and the
// server's turn clock. Side 0 hosts, side 1 joins.
using System.Buffers.Binary;

class Match
{
    const short TimeoutMessage = 1001, ClientForfeit = 212, ServerForfeit = 213;

    public long Id;
    public int Location;
    public decimal Fee;
    public string Password;
    public MatchState State;
    public ulong NetworkId;
    public int Winner = -1;
    public readonly Account[] Players = new Account[2];
    public readonly Card[] Cards = new Card[2];
    public readonly int[] Experience = new int[2];
    /// <summary>Base64 messages waiting for each side, in the order the other side sent them.</summary>
    readonly List<string>[] inbox = { new(), new() };
    /// <summary>Index of the turn being played; the game's record 0 is the table before the first shot.</summary>
    short turn = 1;
    DateTime? deadline;
    short timeoutAsked = -1;

    static DateTime Now => DateTime.UtcNow;

    /// <summary>Sets the state; the host reports waiting once on each entry, so that restarts the turn count and clock.</summary>
    public int SetState(MatchState s)
    {
        if (!Store.Final(State)) State = s;
        if (State == MatchState.WaitingOpponent) (turn, deadline, timeoutAsked) = (1, null, -1);
        if (State == MatchState.ActivelyPlaying && deadline == null) deadline = Now.AddSeconds(Store.TurnSeconds);
        return (int)State;
    }

    /// <summary>Relays a message; forfeit messages also set the match state.</summary>
    public int Send(int side, string data)
    {
        byte[] bytes = Convert.FromBase64String(data);
        if (bytes.Length >= 2 && !Store.Final(State))
        {
            short type = BinaryPrimitives.ReadInt16LittleEndian(bytes);
            if (type == ClientForfeit) State = MatchState.ClientForfeited;
            if (type == ServerForfeit) State = MatchState.MasterForfeited;
        }
        inbox[1 - side].Add(data);
        return (int)State;
    }

    /// <summary>A shot for the current turn sent before its time ran out is relayed; the next turn's time starts
    /// after the replay.</summary>
    public int Turn(int side, string data, short t, float replaySeconds)
    {
        CheckTimeout();
        if (t != turn || (deadline != null && Now > deadline) || Store.Final(State)) return (int)TurnSignaling.ReplayRejected;
        inbox[1 - side].Add(data);
        turn++;
        deadline = Now.AddSeconds(replaySeconds + Store.TurnSeconds);
        return (int)TurnSignaling.ReplayAccepted;
    }

    /// <summary>A timeout asked for the current turn is sent to both sides once the turn's time has passed.</summary>
    public int Timeout(short t)
    {
        CheckTimeout();
        if (t != turn || deadline == null || Store.Final(State)) return (int)TurnSignaling.TimeoutRejected;
        timeoutAsked = t;
        CheckTimeout();
        return (int)TurnSignaling.TimeoutAccepted;
    }

    void CheckTimeout()
    {
        if (timeoutAsked != turn || deadline == null || Now <= deadline) return;
        var msg = new byte[4];
        BinaryPrimitives.WriteInt16LittleEndian(msg, TimeoutMessage);
        BinaryPrimitives.WriteUInt16LittleEndian(msg.AsSpan(2), (ushort)turn);
        foreach (var box in inbox) box.Add(Convert.ToBase64String(msg));
        turn++;
        deadline = Now.AddSeconds(Store.TurnSeconds);
    }

    /// <summary>Hands a side what the other sent since its last poll, with the turn clock and match state.</summary>
    public object Poll(int side)
    {
        CheckTimeout();
        if (side == 1 && State == MatchState.WaitingOpponent) State = MatchState.OpponentConnecting;
        var datas = inbox[side].ToList();
        inbox[side].Clear();
        float secondsLeft = deadline == null ? 0 : (float)Math.Max(0, (deadline.Value - Now).TotalSeconds);
        return new { datas, secondsLeftOfTurn = secondsLeft, currentTurn = turn, state = (int)State, networkId = NetworkId };
    }
}
