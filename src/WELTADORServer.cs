using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using IceEngine;
using UnityEngine;
using UnityEngine.Networking.Types;

/// <summary>
/// Client of the game server. Every call goes through the AuthenticatedHTTPs component on the same
/// object to baseUrl + "api/..."; the answers are kept here for the screens to read.
/// </summary>
public class WELTADORServer : MonoBehaviour {
    static WELTADORServer s_Instance;
    public static WELTADORServer Instance {
        get {
            if (s_Instance == null) {
                s_Instance = FindObjectOfType<WELTADORServer>();
                if (s_Instance == null) {
                    s_Instance = ScreenManager.Instance.gameObject.AddComponent<WELTADORServer>();
                }
            }
            return s_Instance;
        }
    }

    static readonly string[] regionalHosts = { "game-us.example", "game-eu.example", "game-asia.example" };
    const string cloudHostPref = "CloudHost";
    const float locationStatsInterval = 10f;

    public UserInfoDTO userInfo;
    public ServerSettingsDTO serverSettings;
    public InventoryDTO inventory = new InventoryDTO();
    public List<ItemDTO> activeItems = new List<ItemDTO>();
    public ItemDTO previewItem;
    public RankDTO rank;
    public RankDTO rankChange;
    public List<LocationDTO> locations = new List<LocationDTO>();
    public List<TournamentDTO> tournaments = new List<TournamentDTO>();
    public List<TournamentCardDTO> tournamentCards = new List<TournamentCardDTO>();
    public List<IAPDTO> iapCatalog = new List<IAPDTO>();
    public AssistanceDTO assistance = new AssistanceDTO();
    public CreditDTO assistanceRedeemed;

    public MatchStartInfoDTO startInfo;
    public OpponentInfoDTO opponentInfo;
    public MatchState latestMatchStateFromServer;
    public NetworkID latestNetworkIDFromServer;

    AuthenticatedHTTPs http;
    bool selecting, serverSelected, requestingAssistance, pollingLocations;

    /// <summary>
    /// A match message waiting its turn: messages are posted one at a time so the server relays them
    /// in the order they were sent.
    /// </summary>
    class Outgoing {
        public string url, data;
        public bool done;
        public StateDTO answer;
    }
    readonly Queue<Outgoing> outgoing = new Queue<Outgoing>();
    bool sending;

    AuthenticatedHTTPs Http {
        get {
            if (http == null) {
                http = GetComponent<AuthenticatedHTTPs>();
                if (http == null) {
                    http = gameObject.AddComponent<AuthenticatedHTTPs>();
                }
            }
            return http;
        }
    }

    string Url(string path) {
        return Http.baseUrl + "api/" + path;
    }

    string MatchUrl(string path) {
        return Url("match/" + startInfo.MatchId + "/" + path);
    }

    static void Raise(Action<GameState> raise) {
        foreach (GameState gameState in FindObjectsOfType<GameState>()) {
            raise(gameState);
        }
    }

    /// <summary>
    /// Yields the call's answer once it has arrived, for callers using StartCoroutine&lt;T&gt;.
    /// </summary>
    static IEnumerator Answer<T>(Coroutine<T> routine) {
        yield return routine.coroutine;
        yield return routine.returnVal;
    }

    IEnumerator Fetch<T>(string url, Action<T> keep) where T : class, new() {
        var routine = Http.Get<T>(url);
        yield return routine.coroutine;
        if (routine.returnVal != null) {
            keep(routine.returnVal);
        }
    }

    // ---- sign-in ----

    /// <summary>
    /// Pings every candidate server at once and takes the first to answer; the CloudHost pref, when
    /// set, is the only candidate. Tries again every second until one answers.
    /// </summary>
    public void SelectFastestServerAsync() {
        if (selecting) {
            return;
        }
        selecting = true;
        StartCoroutine(SelectFastestServer());
    }

    IEnumerator SelectFastestServer() {
        string cloudHost = PlayerPrefs.GetString(cloudHostPref);
        string[] candidates = string.IsNullOrEmpty(cloudHost) ? regionalHosts : new[] { cloudHost };
        while (!serverSelected) {
            var pings = candidates.Select(c => StartCoroutine(Ping(BaseUrl(c)))).ToList();
            foreach (var ping in pings) {
                yield return ping;
            }
            if (!serverSelected) {
                yield return new WaitForSeconds(1f);
            }
        }
    }

    /// <summary>
    /// "game-eu.example" gives "https://game-eu.example/"; an address with a scheme is kept as is.
    /// </summary>
    static string BaseUrl(string host) {
        if (!host.Contains("://")) {
            host = "https://" + host;
        }
        return host.TrimEnd('/') + "/";
    }

    IEnumerator Ping(string baseUrl) {
        var routine = this.StartCoroutine<string>(Http.Get(baseUrl + "api/ping", 10));
        yield return routine.coroutine;
        if (routine.returnVal != null && !serverSelected) {
            serverSelected = true;
            Http.baseUrl = baseUrl;
            Debug.Log("Selected server " + baseUrl);
        }
    }

    public bool ServerSelected() {
        return serverSelected;
    }

    public Coroutine<bool> Register(string userId, string password) {
        return Http.Register(userId, password, "api/account/register");
    }

    /// <summary>
    /// Gets a token, then everything the screens read once signed in.
    /// </summary>
    public IEnumerator Login(string userId, string password) {
        var login = Http.Login(userId, password, "api/token");
        yield return login.coroutine;
        if (!login.returnVal) {
            yield break;
        }
        yield return FetchUserInfo();
        yield return FetchInventory();
        yield return FetchActiveItems();
        yield return FetchRank();
        yield return Fetch<ServerSettingsDTO>(Url("settings"), d => serverSettings = d);
        yield return FetchLocations();
        yield return Fetch<List<TournamentDTO>>(Url("tournaments"), d => tournaments = d);
        yield return FetchTournamentCards();
        yield return Fetch<List<IAPDTO>>(Url("iap"), d => iapCatalog = d);
        yield return FetchAssistance(false);
        if (!pollingLocations) {
            pollingLocations = true;
            StartCoroutine(PollLocationStats());
        }
    }

    public bool IsLoggedIn() {
        return Http.IsLoggedIn() && userInfo != null && serverSettings != null;
    }

    /// <summary>
    /// Stats go to the selected server only; without one nothing is sent.
    /// </summary>
    public IEnumerator ReportStats(List<RequestStatDTO> stats) {
        if (!serverSelected) {
            yield break;
        }
        yield return StartCoroutine(Http.PostJSON(Url("stats"), stats));
    }

    // ---- account ----

    public IEnumerator FetchUserInfo() {
        return Fetch<UserInfoDTO>(Url("user"), KeepUserInfo);
    }

    void KeepUserInfo(UserInfoDTO dto) {
        userInfo = dto;
        Raise(g => g.PlayerInfoReceived());
    }

    public IEnumerator UpdateNickname(string nickname) {
        var routine = Http.PostNoParams<UserInfoDTO>(Url("user/nickname?name=" + Uri.EscapeDataString(nickname)));
        yield return routine.coroutine;
        if (routine.returnVal != null) {
            KeepUserInfo(routine.returnVal);
        }
    }

    public IEnumerator FetchInventory() {
        return Fetch<InventoryDTO>(Url("inventory"), d => {
            inventory = d;
            Raise(g => g.InventoryReceived());
        });
    }

    public IEnumerator FetchWallet() {
        return Fetch<List<CreditDTO>>(Url("wallet"), d => {
            inventory.credits = d;
            Raise(g => g.InventoryReceived());
        });
    }

    public void UpdateWallet() {
        StartCoroutine(FetchWallet());
    }

    public IEnumerator FetchActiveItems() {
        return Fetch<List<ItemDTO>>(Url("items/active"), d => activeItems = d);
    }

    /// <summary>
    /// Sends the active items and the item being previewed (if any), then refreshes the wallet.
    /// </summary>
    public void SyncActivationsToServer() {
        StartCoroutine(SyncActivations());
    }

    IEnumerator SyncActivations() {
        string url = Url("items/active" + (previewItem != null ? "?preview=" + previewItem.id : string.Empty));
        var routine = Http.Post<List<ItemDTO>, List<long>>(url, activeItems.Select(i => i.id).ToList());
        yield return routine.coroutine;
        if (routine.returnVal != null) {
            activeItems = routine.returnVal;
        }
        yield return FetchWallet();
    }

    public IEnumerator FetchRank() {
        return Fetch<RankDTO>(Url("rank"), d => rank = d);
    }

    public void AddFacebookConnection(string userId, string accessToken) {
        StartCoroutine(AddFacebook(userId, accessToken));
    }

    IEnumerator AddFacebook(string userId, string accessToken) {
        var routine = Http.PostNoParams<UserInfoDTO>(Url("facebook?userId=" + Uri.EscapeDataString(userId)
            + "&accessToken=" + Uri.EscapeDataString(accessToken)));
        yield return routine.coroutine;
        if (routine.returnVal != null) {
            KeepUserInfo(routine.returnVal);
            yield return FetchWallet();
        }
    }

    public IEnumerator GetAccountLinkingCode() {
        return Answer(Http.PostNoParams<AccountLinkCodeDTO>(Url("link/code")));
    }

    public IEnumerator GetAccountLinkingStatus(string code) {
        return Answer(Http.Get<StateDTO>(Url("link/code/" + code.ToLower())));
    }

    public IEnumerator LinkWithCode(string code) {
        return Answer(Http.PostNoParams<StateDTO>(Url("link/code/" + code.ToLower())));
    }

    // ---- locations and coin assistance ----

    public IEnumerator FetchLocations() {
        return Fetch<List<LocationDTO>>(Url("locations"), d => {
            locations = d;
            Raise(g => g.LocationStatsReceived());
        });
    }

    IEnumerator PollLocationStats() {
        while (true) {
            yield return new WaitForSeconds(locationStatsInterval);
            yield return FetchLocations();
        }
    }

    /// <summary>
    /// Table locations only; the tournament's location has a negative id.
    /// </summary>
    List<LocationDTO> Tables() {
        return locations.Where(l => l.id > 0).ToList();
    }

    public bool CanPlayerAffordLocation(int locationId) {
        LocationDTO location = locations.FirstOrDefault(l => l.id == locationId);
        return location != null && CreditDTO.Contains(inventory.credits, location.entryFee);
    }

    public bool CanPlayerAffordAnyLocation() {
        return Tables().Any(l => CreditDTO.Contains(inventory.credits, l.entryFee));
    }

    public int GetRandomLocation() {
        List<LocationDTO> tables = Tables();
        return tables[UnityEngine.Random.Range(0, tables.Count)].id;
    }

    public int GetChallengeLocationId() {
        return Tables().Select(l => l.id).FirstOrDefault();
    }

    public int? GetPlayerAmount(int locationId) {
        LocationDTO location = locations.FirstOrDefault(l => l.id == locationId);
        return location == null ? (int?)null : location.playerAmount;
    }

    /// <summary>
    /// Asks the server for coins and, while they are on their way, checks back when they are due.
    /// </summary>
    public void StartRequestingCoinAssistance() {
        if (!requestingAssistance) {
            StartCoroutine(RequestCoinAssistance());
        }
    }

    IEnumerator RequestCoinAssistance() {
        requestingAssistance = true;
        yield return FetchAssistance(true);
        while (assistance.isComing) {
            yield return new WaitForSeconds(Mathf.Max(1f, (float)assistance.SecondsUntil));
            yield return FetchAssistance(false);
        }
        requestingAssistance = false;
    }

    /// <summary>
    /// The server pays a due assistance when asked; the paid amount is kept in assistanceRedeemed
    /// after the wallet has been refreshed.
    /// </summary>
    IEnumerator FetchAssistance(bool request) {
        var routine = request ? Http.PostNoParams<AssistanceDTO>(Url("assistance")) : Http.Get<AssistanceDTO>(Url("assistance"));
        yield return routine.coroutine;
        if (routine.returnVal == null) {
            yield break;
        }
        assistance = routine.returnVal;
        if (assistance.redeemed != null) {
            yield return FetchWallet();
            assistanceRedeemed = assistance.redeemed;
        }
    }

    public void ResetAssistanceData() {
        assistanceRedeemed = null;
    }

    // ---- tournaments ----

    public IEnumerator FetchTournamentCards() {
        return Fetch<List<TournamentCardDTO>>(Url("tournaments/cards"), d => {
            tournamentCards = d;
            Raise(g => g.TournamentCardsUpdated());
        });
    }

    public IEnumerator RegisterForTournament(long tournamentId) {
        return Answer(Http.PostNoParams<StateDTO>(Url("tournaments/" + tournamentId + "/register")));
    }

    public IEnumerator ClaimTournamentWinnings(long cardId) {
        var routine = Http.PostNoParams<WinningsDTO>(Url("tournaments/cards/" + cardId + "/claim"));
        yield return routine.coroutine;
        yield return FetchWallet();
        yield return routine.returnVal;
    }

    /// <summary>
    /// After a tournament match, refetches the card each second until the match's result shows on it
    /// (at most 30 tries).
    /// </summary>
    public IEnumerator PollCardChange() {
        TournamentCardDTO card = tournamentCards.FirstOrDefault();
        int before = card == null ? -1 : card.wins + card.losses;
        for (int i = 0; i < 30; i++) {
            yield return new WaitForSeconds(1f);
            yield return FetchTournamentCards();
            card = tournamentCards.FirstOrDefault();
            if (card == null || card.wins + card.losses != before) {
                yield break;
            }
        }
    }

    // ---- matchmaking ----

    /// <summary>
    /// One matchmaking request for the next match's location (or tournament card); without a partner
    /// yet it waits a second so the caller can simply ask again.
    /// </summary>
    public IEnumerator RequestMatchPartner() {
        RuntimeConfiguration config = RuntimeConfiguration.Instance;
        return KeepStartInfo(Http.PostNoParams<MatchStartInfoDTO>(
            Url("match/request?location=" + config.matchLocation + "&card=" + config.tournamentCardId)));
    }

    public IEnumerator GetChallengeMatchInfo(long matchId) {
        return KeepStartInfo(Http.Get<MatchStartInfoDTO>(Url("challenges/" + matchId)));
    }

    IEnumerator KeepStartInfo(Coroutine<MatchStartInfoDTO> routine) {
        yield return routine.coroutine;
        if (routine.returnVal != null && routine.returnVal.MatchId != 0) {
            startInfo = routine.returnVal;
        }
        else {
            yield return new WaitForSeconds(1f);
        }
    }

    public bool MatchPartnerFound() {
        return startInfo != null;
    }

    public void AcceptChallenge(long matchId) {
        Http.PostNoParams<StateDTO>(Url("challenges/" + matchId + "/accept"));
    }

    public void ResetBetweenMatches() {
        startInfo = null;
        opponentInfo = null;
        rankChange = null;
        latestMatchStateFromServer = MatchState.Created;
        latestNetworkIDFromServer = (NetworkID)0;
    }

    public void SetOfflineOpponentInfo() {
        opponentInfo = new OpponentInfoDTO { OpponentNickname = "Player #2" };
    }

    public void SetComputerOpponentInfo() {
        opponentInfo = new OpponentInfoDTO { OpponentNickname = "Computer" };
    }

    // ---- the current match ----

    bool IsCurrentMatch(long matchId) {
        return startInfo != null && startInfo.MatchId == matchId;
    }

    /// <summary>
    /// Keeps the match state from the answer, unless the match is no longer the current one.
    /// </summary>
    IEnumerator PostMatchState(long matchId, string path) {
        var routine = Http.PostNoParams<StateDTO>(Url("match/" + matchId + "/" + path));
        yield return routine.coroutine;
        if (routine.returnVal != null && IsCurrentMatch(matchId)) {
            latestMatchStateFromServer = (MatchState)routine.returnVal.state;
        }
    }

    public IEnumerator ReportNetworkId(long matchId, NetworkID networkId) {
        return PostMatchState(matchId, "networkid?value=" + (ulong)networkId);
    }

    public IEnumerator MatchStateChange(long matchId, MatchState state) {
        return PostMatchState(matchId, "state?state=" + (int)state);
    }

    public IEnumerator ReconnectAttempt() {
        return PostMatchState(startInfo.MatchId, "reconnect");
    }

    public void NotifyServerOfMatchStatus(bool serverWon) {
        StartCoroutine(PostMatchState(startInfo.MatchId, "result?serverWon=" + (serverWon ? "true" : "false")));
    }

    public IEnumerator FetchMatchState() {
        long matchId = startInfo.MatchId;
        return Fetch<StateDTO>(MatchUrl("state"), d => {
            if (IsCurrentMatch(matchId)) {
                latestMatchStateFromServer = (MatchState)d.state;
            }
        });
    }

    public IEnumerator FetchOpponentInfo() {
        return Fetch<OpponentInfoDTO>(MatchUrl("opponent"), d => {
            opponentInfo = d;
            Raise(g => g.OpponentFound(d));
        });
    }

    public IEnumerator FetchProgressAfterMatch() {
        return Fetch<RankDTO>(MatchUrl("progress"), d => rankChange = d);
    }

    public IEnumerator MatchSend(byte[] arr, int length) {
        return SendInOrder(MatchUrl("data"), arr, length);
    }

    /// <summary>
    /// Sends a shot's replay for the given turn; the answer's state is a TurnSignaling.
    /// </summary>
    public IEnumerator MatchSendTurn(byte[] arr, int length, short currentTurn, bool myTurnNext, float fullReplayLengthSeconds) {
        return SendInOrder(MatchUrl("turn?turn=" + currentTurn + "&replaySeconds="
            + fullReplayLengthSeconds.ToString(CultureInfo.InvariantCulture)), arr, length);
    }

    /// <summary>
    /// Copies the bytes at once (the caller reuses its buffer), queues them, and yields the server's
    /// answer once this message's turn in the queue has been sent.
    /// </summary>
    IEnumerator SendInOrder(string url, byte[] arr, int length) {
        var message = new Outgoing { url = url, data = Convert.ToBase64String(arr, 0, length) };
        outgoing.Enqueue(message);
        if (!sending) {
            StartCoroutine(SendQueued());
        }
        return WaitForAnswer(message);
    }

    static IEnumerator WaitForAnswer(Outgoing message) {
        while (!message.done) {
            yield return null;
        }
        yield return message.answer;
    }

    IEnumerator SendQueued() {
        sending = true;
        while (outgoing.Count > 0) {
            Outgoing message = outgoing.Peek();
            var routine = Http.Post<StateDTO, string>(message.url, message.data);
            yield return routine.coroutine;
            message.answer = routine.returnVal;
            message.done = true;
            outgoing.Dequeue();
        }
        sending = false;
    }

    /// <summary>
    /// Fetches what the opponent sent since the last poll, with the server's turn clock; also keeps
    /// the match state and the network id of the host's room.
    /// </summary>
    public IEnumerator MatchGetUpdate() {
        long matchId = startInfo.MatchId;
        var routine = Http.Get<MatchDataResponseDTO>(MatchUrl("data"));
        yield return routine.coroutine;
        MatchDataResponseDTO dto = routine.returnVal;
        if (dto != null && IsCurrentMatch(matchId)) {
            latestMatchStateFromServer = (MatchState)dto.state;
            latestNetworkIDFromServer = (NetworkID)dto.networkId;
        }
        yield return dto;
    }

    /// <summary>
    /// Asks the server to time out the given turn; once the turn's time has passed, the server sends
    /// both sides a timeout message (1001).
    /// </summary>
    public IEnumerator MatchTimeout(short turn) {
        yield return Http.PostNoParams<StateDTO>(MatchUrl("timeout?turn=" + turn)).coroutine;
    }
}
