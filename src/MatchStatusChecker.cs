using System.Collections;
using System.Collections.Generic;
using IceEngine;
using UnityEngine;

/// <summary>
// For some reason in a rare situation match state becomes stale
// after the other player joins, which is essential for successful connections 
// and server would like to kick this dude. Otherwise (server 3) this user
// will never be able to queue for a match. 
/// </summary>
public class MatchStatusChecker : MonoBehaviour
{
    /// <summary>
    /// Polls the match state every second before the game starts and every 5 seconds after, one
    /// fetch at a time.
    /// </summary>
    float secsBetween;
    
    void Start()
    {
        secsBetween = 1f;
        IngameScene.gameState.OnGameStarted += () => secsBetween = 5f;
        StartCoroutine(CheckStatus());
    }

    IEnumerator CheckStatus() {
        while(true) {
            // Stops once the component is destroyed, since Unity's null check then returns true.
            if(this == null) {
                yield break;
            }
            yield return StartCoroutine(WELTADORServer.Instance.FetchMatchState());
            yield return new WaitForSeconds(secsBetween);
        }
    }
}
