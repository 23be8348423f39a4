/*
 * Signs in to Google Play and, once both the Google Play name has arrived and the game server
 * connection is up, updates the server nickname to that name if it differs. Sign-in runs at Start
 * only if an earlier run stored the PlayerPrefs flag.
 */
using System;
using GooglePlayGames;
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class GooglePlayNameSetter : MonoBehaviour {

	private const string GOOGLE_PLAY_NAME_RECEIVED = "GOOGLE_PLAY_NAME_RECEIVED";

	private bool weltadorConnected;

	string googlePlayName;

	[HideInInspector]
	public bool loggedIn = false;

	void Start() {
		Authenticator.Instance.RunWhenConnected(() => weltadorConnected = true);
		if (GooglePlayHasBeenLoggedInAtLeastOnceSometimes()) {
			CheckNameFromGooglePlay();
		}
	}

	public void CheckNameFromGooglePlay() {
		PlayGamesPlatform.DebugLogEnabled = true;
		PlayGamesPlatform.Activate();
		Social.localUser.Authenticate(success => {
			Debug.Log("Google Play authenticated: " + success);
			if (success) {
				googlePlayName = Social.localUser.userName;
				PlayerPrefs.SetInt(GOOGLE_PLAY_NAME_RECEIVED, 1);
				loggedIn = true;
			}
		});
	}

	// Update is called once per frame
	void Update() {
		// The two callbacks can complete in either order, so the check waits for both and then
		// disables the component so it acts only once.
		if (googlePlayName != null && weltadorConnected) {
			if (!WELTADORServer.Instance.userInfo.Nickname.Equals(googlePlayName)) {
				StartCoroutine(WELTADORServer.Instance.UpdateNickname(googlePlayName));
			}
			enabled = false;
		}
	}

	public static bool GooglePlayHasBeenLoggedInAtLeastOnceSometimes() {
		return PlayerPrefs.HasKey(GOOGLE_PLAY_NAME_RECEIVED);
	}
}
