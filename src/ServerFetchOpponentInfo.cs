/*
 * Waits until the server reports an opponent connecting, active play or an accepted challenge. It
 * then starts one opponent-info fetch on the server and disables itself so it runs only once.
 */
using UnityEngine;

public class ServerFetchOpponentInfo : MonoBehaviour
{

    WELTADORServer serv;

	void Start ()
    {
        serv = WELTADORServer.Instance;
	}

    void Update()
    {
        if (serv.latestMatchStateFromServer == MatchState.OpponentConnecting ||
            serv.latestMatchStateFromServer == MatchState.ActivelyPlaying ||
            serv.latestMatchStateFromServer == MatchState.ChallengeAccepted)
        {
            serv.StartCoroutine(serv.FetchOpponentInfo());
            enabled = false;
        }
    }
}
