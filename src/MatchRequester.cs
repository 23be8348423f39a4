/*
 * Decides how the in-game scene starts. Offline, it activates a set version root with its network
 * components disabled. Online, after authentication, it asks the game server for a match partner
 * or challenge match info until one is found. The server's start info picks which entry of
 * versions to activate, and that root's IGameClient receives the start info and is enabled. A
 * negative match id instead leaves the scene and shows an error popup.
 */
using System;
using System.Collections;
using IceEngine;
using UI;
using UnityEngine;
using IFacebook;
using Object = UnityEngine.Object;

public class MatchRequester : MonoBehaviour 
{
	StatusDebug statusDebug;
	public bool forceOffline;
	public GameObject [] versions;
	/// <summary>
	/// Index into versions used when offline. That entry must exist and carry every component that
	/// Start disables.
	/// </summary>
	int offlineVersion = 3;
    

    void Awake() {
		// Null entries are skipped, and every other entry must have an IGameClient to receive the
		// offline and single-player flags.
		foreach (var go in versions) {
			if (go == null) {
				continue;
			}
			var client = go.GetComponent<IGameClient>();
			client.offline = IsOffline();
			client.singlePlayer = RuntimeConfiguration.Instance.isSinglePlayer;
		}
		statusDebug = FindObjectOfType<StatusDebug>();
	}
	
	public bool IsOffline() {
		return forceOffline || RuntimeConfiguration.Instance.isOffline;
	}
	
	void Msg(string msg) {
		Debug.Log(msg);
		statusDebug.ShowMessage(msg);
	}
	
	void Start()
	{
		if (!IsOffline()) {
            // The coroutine starts only once authentication is up, and not at all if this
            // component was destroyed in the meantime.
            Authenticator.Instance.RunWhenConnected(()=> {
	            if (this == null) {
		            return;
	            }
	            var runtimeConfig = RuntimeConfiguration.Instance;
                if (runtimeConfig.IsChallengeMatch()) {
                    StartCoroutine(RequestChallengeMatchInfo(runtimeConfig.challengeMatchId));
                }
                else {
                    StartCoroutine(RequestMatchPartner());
                }
	        });
        } else {
			var go = versions[offlineVersion];

			go.SetActive(true);

			// in offline mode we remove these scripts, as some of them
			// might interfere with the offline game.
			go.GetComponent<WELTADORTimerSyncer>().enabled = false;
			go.GetComponent<WELTADORTimeout>().enabled = false;
			go.GetComponent<UNETClient>().enabled = false;
			go.GetComponent<WELTADORMatchClient>().enabled = false;
			go.GetComponent<Player>().enabled = false;
			go.GetComponent<BufferedClientV3>().enabled = false;

			IngameScene.gameState.NetworkStarted(go);
			
            go = versions[offlineVersion];
            go.GetComponent<IGameClient>().enabled = true;
        }
	}

    /// <summary>
    /// Clears the server's per-match state whenever this component is destroyed, whether or not a
    /// match was found.
    /// </summary>
    void OnDestroy() {
        WELTADORServer.Instance.ResetBetweenMatches();
    }

    IEnumerator RequestChallengeMatchInfo(long matchId) {
        yield return new WaitForEndOfFrame();
        
        WELTADORServer serv = WELTADORServer.Instance;
        
        ScreenManager.Instance.PushPopup("PopupMatchMaking", string.Empty, string.Empty, string.Empty);
        Msg(Translate.String("#STATUS_CHALLENGE_STARTING"));

        // Repeats the request until the server reports a partner, with no attempt limit. The loop
        // ends only with a result or when this component is destroyed.
        do {
            yield return StartCoroutine(serv.GetChallengeMatchInfo(matchId));
        } while(!serv.MatchPartnerFound());
        
        // because we pop the dialog when pushing scene,
        // we must yield it to run. Otherwise it will
        // immediately pop after trying to push scene.

        // start actual game
        if(serv.startInfo.MatchId < 0) {
            HandleError(serv.startInfo.MatchId);
            yield break;
        }
            
        // ExperimentalVersion is used directly as an index, so it must lie within versions and
        // name a non-null root with an IGameClient.
        GameObject vGo = versions[serv.startInfo.ExperimentalVersion];

        var gameClient = vGo.GetComponent<IGameClient>();
        gameClient.startInfo = serv.startInfo;
        
        Debug.Log("Challenge MatchStartInfo received: "
                                       + gameClient.startInfo.MatchId + " "
                                       + gameClient.startInfo.GameName + " "
                                       + gameClient.startInfo.ExperimentalVersion);

        SetupVersion(vGo, serv.startInfo.ExperimentalVersion);
    }

    /// <summary>
    /// The root is activated and passed to NetworkStarted before its client is enabled. Roots below
    /// version 3 also turn on the MatchStatusChecker on this object, which polls the match state.
    /// </summary>
    void SetupVersion(GameObject versionRoot, int experimentalVersion) {
        versionRoot.SetActive(true);
        
        IngameScene.gameState.NetworkStarted(versionRoot);
		
        versionRoot.GetComponent<IGameClient>().enabled = true;

        if(experimentalVersion < 3) {
            GetComponent<MatchStatusChecker>().enabled = true;
        }
    }
	
    IEnumerator RequestMatchPartner()
	{
        yield return new WaitForEndOfFrame();
        
		WELTADORServer serv = WELTADORServer.Instance;
        
        ScreenManager.Instance.PushPopup("PopupMatchMaking", string.Empty, string.Empty, string.Empty);
		Msg(Translate.String("#STATUS_REQUESTING_OPPONENT"));

		do {
			yield return StartCoroutine(serv.RequestMatchPartner());	
		} while(!serv.MatchPartnerFound());

        // because we pop the dialog when pushing scene,
        // we must yield it to run. Otherwise it will
        // immediately pop after trying to push scene.

        // start actual game
        if(serv.startInfo.MatchId < 0) {
            HandleError(serv.startInfo.MatchId);
            yield break;
        }
            
        GameObject vGo = versions[serv.startInfo.ExperimentalVersion];
        
        var gameClient = vGo.GetComponent<IGameClient>();
        gameClient.startInfo = serv.startInfo;
        Debug.Log("Location-based MatchStartInfo received: "
                                       + gameClient.startInfo.MatchId + " "
                                       + gameClient.startInfo.GameName + " "
                                       + gameClient.startInfo.ExperimentalVersion);
        SetupVersion(vGo, serv.startInfo.ExperimentalVersion);
    }

    /// <summary>
    /// Maps the server's negative match id to a message key. For example, -3 shows the
    /// can't-afford-location text, while -1 or any other value falls to the default. The popups and
    /// scene are popped before the error popup is pushed.
    /// </summary>
    void HandleError(long errorCode) {
        Debug.LogWarning("MatchId negative indicated some kind of error. Returning to earlier screen and showing popup");

        ScreenManager.Instance.PopAllActivePopups();
        ScreenManager.Instance.PopScene();
        
        string msg;
        switch(errorCode) {
            case -4L:
                msg = "#MATCHMAKING_ERROR_CONTENT_UPDATE_NEEDED";
                break;
            case -3L:
                msg = "#MATCHMAKING_ERROR_CONTENT_CANT_AFFORD_LOCATION";
                break;
            case -2L:
                msg = "#MATCHMAKING_ERROR_CONTENT_WRONG_LOCATION_ID";
                break;
            default:
                msg = "#MATCHMAKING_ERROR_CONTENT_DEFAULT";
                break;
        }
        msg = Translate.String(msg);
        var title = Translate.String("#MATCHMAKING_ERROR_TITLE");

        ScreenManager.Instance.PushPopup("PopupMessageWithAvatar", title, msg, string.Empty);
    }
}
