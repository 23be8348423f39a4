/*
 * Accepts a challenged match and then opens the in-game scene.
 */
using UnityEngine;

public class SteamChallengeListener : MonoBehaviour
{
	public void ChallengeAccepted(long matchId)
	{
		// The server accepts the match before the runtime configuration records it as the next
		// match, and the scene is pushed last.
		WELTADORServer.Instance.AcceptChallenge(matchId);
		RuntimeConfiguration.Instance.NextMatchChallenge(matchId);
		IceEngine.ScreenManager.Instance.PushScene("IngameScene", false, false);
	}
}
