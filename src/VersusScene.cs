/*
 * Runs the ordinary-match selection screen. A static gameState property lets other code reach this
 * scene's GameState. On start, and again whenever the screen returns, it checks that the player
 * can afford a location. If not, it shows a popup whose OK leaves the scene, and it starts a coin
 * assistance request.
 */
using UnityEngine;
using IceEngine;
using System;

public class VersusScene : GameScreen {
	
	bool wasDisabled;
	
	private static VersusScene singleton;
	
	/// <summary>
	/// Finds the scene instance on first use and caches it. It returns the GameState set in the
	/// editor, or null with a warning if no VersusScene exists.
	/// </summary>
	public static GameState gameState {
		get {
			if(singleton == null) {
				singleton = FindObjectOfType<VersusScene>();
				if(singleton == null) {
					Debug.LogWarning("VersusScene.gameState called from outside the VersusScene scene");
					return null;
				}
			}
			return singleton.gameStateFromEditor;
		}
	}
	
	public GameState gameStateFromEditor;

	public override void Start() {
		base.Start();
		gameState.SceneReady();
		CheckIfPlayerCanAffordToPlay();
	}
	
	void CheckIfPlayerCanAffordToPlay() {
		if(!WELTADORServer.Instance.CanPlayerAffordAnyLocation()) {
			string title = Translate.String("#NOT_ENOUGH_FUNDS_FOR_ONLINE_TITLE");
			string message = Translate.String("#NOT_ENOUGH_FUNDS_FOR_ONLINE_CONTENT");
			OkCancelPopup popup = (OkCancelPopup)ScreenManager.Instance.PushPopup("PopupAssistance", title, message, string.Empty);
			popup.OnOk += ScreenManager.Instance.PopScene;
			popup.GetComponent<PopupAssistance>().waitingTime = GetTimeUntilAssistance();
			popup.GetComponent<PopupAssistance>().Refresh();
			WELTADORServer.Instance.StartRequestingCoinAssistance();
		}
	}
	
	/// <summary>
	/// If assistance is already coming, the popup waits its remaining seconds; otherwise it waits
	/// the configured delay.
	/// </summary>
	TimeSpan GetTimeUntilAssistance() {
		WELTADORServer serv = WELTADORServer.Instance;
		if(serv.assistance.isComing)
			return TimeSpan.FromSeconds(serv.assistance.SecondsUntil);
		return serv.serverSettings.CoinAssistanceWaitingTime;
	}
	
	/// <summary>
	/// Starts an ordinary match at the chosen location.
	/// </summary>
	public void OnPlay(int location) {
		RuntimeConfiguration.Instance.NextMatchLocation(location);
		ScreenManager.Instance.PushScene("IngameScene");
	}
	
	public override void AnimateExit() {
		base.AnimateExit();
		gameState.ExitScene();
	}
	
	public override void OnDisable() {
		base.OnDisable();
		wasDisabled = true;
	}
	
	/// <summary>
	/// Only a re-enable after a disable resumes the game state and checks funds again.
	/// </summary>
	public override void OnEnable() {
		base.OnEnable();
		if(wasDisabled) {
			gameState.SceneResumed();
			CheckIfPlayerCanAffordToPlay();
		}
	}

	
}
