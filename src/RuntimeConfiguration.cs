/*
 * Singleton, created on first access, that holds how the next match should be set up. Each
 * NextMatch method overwrites every match field at once: the offline and single-player flags, the
 * location, and the tournament card and challenge ids, where -1 means none. IsChallengeMatch and
 * IsTournamentMatch only compare those ids with -1. Online modes take their location from
 * WELTADORServer, while offline and single-player use -1. tabToBeActivated and debugKeysEnabled
 * are separate from the match setup.
 */
using UnityEngine;

public class RuntimeConfiguration
{
    public int tabToBeActivated;
    public static bool debugKeysEnabled;

    /// <summary>
    /// Private, so Instance is the only way to obtain the object.
    /// </summary>
    private RuntimeConfiguration()
    {
    }

    private static RuntimeConfiguration s_Instance = null;

    public static RuntimeConfiguration Instance
    {
        get 
        {
            if (s_Instance == null)
            {
                s_Instance = new RuntimeConfiguration();
            }

            return s_Instance;
        }
    }

    public bool isOffline { get; private set; }
    public bool isSinglePlayer { get; private set; }
    public int matchLocation { get; private set; }
    public long tournamentCardId { get; private set; }
    public long challengeMatchId { get; private set; }

    public void NextMatchLocation(int matchLocation)
    {
        tournamentCardId = -1;
        challengeMatchId = -1;

        this.matchLocation = matchLocation;
        isOffline = false;
        isSinglePlayer = false;
    }

    public void NextMatchChallenge(long challengeMatchId)
    {
        tournamentCardId = -1;
        this.challengeMatchId = challengeMatchId;

        // A challenge match keeps its id but takes the server's challenge location.
        this.matchLocation = WELTADORServer.Instance.GetChallengeLocationId();
        isOffline = false;
        isSinglePlayer = false;
    }

    public void NextMatchOffline()
    {
        tournamentCardId = -1;
        challengeMatchId = -1;

        matchLocation = -1;
        isOffline = true;
        isSinglePlayer = false;
    }

    public void NextMatchSinglePlayer() 
    {
        tournamentCardId = -1;
        challengeMatchId = -1;

        matchLocation = -1;
        // Single-player is also treated as offline, so both flags are true.
        isOffline = true;
        isSinglePlayer = true;
    }

    public void NextMatchTournament(long cardId)
    {
        tournamentCardId = cardId;
        challengeMatchId = -1;

        matchLocation = WELTADORServer.Instance.GetRandomLocation();
        isOffline = false;
        isSinglePlayer = false;
    }

    public bool IsChallengeMatch()
    {
        return challengeMatchId != -1;
    }

    public bool IsTournamentMatch()
    {
        return tournamentCardId != -1;
    }
}
