/*
 * Runs the end-of-match screen. Awake decides from the replay outcome whether the local player won
 * and plays the win or lose sound. It then hides or mutes parts of the screen and sets the replay
 * button according to the match type. The play-again and main-menu buttons first try to show a
 * video ad and run their scene change afterwards, while the shop button changes scene at once.
 * OnCreditsArriving and OnSwitchingToOwnPlayer react to later moments of the screen.
 */
using IceEngine;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.UI;

public class GameOverPopup : PopupScreen {
  private const string videoName = "video";
  public GameObject[] disableInLocalMultiplayer, winnerEffects, disableInCanceledMatches;
  public Button replayButton;

  private bool localPlayerWon;
  private AudioSource creditArrivingSound;
  private IGameClient gameClient;

  public void OnPlayAgain() {
    TryToPlayVideo(PlayAgain);
  }

  private void TryToPlayVideo(System.Action afterVideo) {
    // The ad is skipped offline or when it is not loaded. When it is shown, the continuation runs
    // from the result callback whatever the result, so the scene change waits for the ad.
    if (Advertisement.IsReady(videoName) && !gameClient.offline) {
      System.Action<ShowResult> afterVideoPlayed = delegate(ShowResult obj) {
        afterVideo();
      };
      ShowOptions options = new ShowOptions { resultCallback = afterVideoPlayed };
      Advertisement.Show(videoName, options);
    } else {
      Debug.Log("Video is not ready: " + videoName);
      afterVideo();
    }
  }

  private void PlayAgain() {
    ClosePopup(true);
    ScreenManager.Instance.PopScene();
    ScreenManager.Instance.PushScene("IngameScene", true);
  }

  public void OnReturnToMainMenu() {
    TryToPlayVideo(ReturnToMainMenu);
  }

  private void ReturnToMainMenu() {
    ClosePopup(true);
    ScreenManager.Instance.PopScene();
    // The events popup is only offered after online multiplayer matches that are not challenges.
    if(!RuntimeConfiguration.Instance.isOffline && !RuntimeConfiguration.Instance.isSinglePlayer && !RuntimeConfiguration.Instance.IsChallengeMatch()) {
      ScreenManager.Instance.PushPopup("PopupEvents");
    }
  }

  public void OnMoveToShop() {
    ClosePopup(true);
    ScreenManager.Instance.PopScene();
    ScreenManager.Instance.PushScene("ShopScene", true);
  }

  private void Awake() {
    Replay replay = FindObjectOfType<Replay>();
    gameClient = FindObjectOfType<IGameClient>();

    creditArrivingSound = gameObject.AddComponent<AudioSource>();
    creditArrivingSound.loop = false;
    creditArrivingSound.clip = SoundManager.Instance.GetAudioClip(PoolSounds.Match_Entry_Fee);

    if (!replay.current.outcome.MatchWasCanceled()) {
      int playerIndex = replay.current.outcome.winningPlayerIndex;
      localPlayerWon = false;
      // Offline, player index 0 is the local player; online, the host plays index 0 and the guest
      // plays index 1.
      if (gameClient.offline) {
        localPlayerWon = (playerIndex == 0);
      } else {
        if (playerIndex == 0 && gameClient.isHost || playerIndex == 1 && !gameClient.isHost) {
          localPlayerWon = true;
        }
      }
      Debug.Log("winning index: " + playerIndex);

      MiddlePointFlipper[] middlePointFlippers = GetComponentsInChildren<MiddlePointFlipper>();
      for (int i = 0; i < middlePointFlippers.Length; i++) {
        // The flippers run only when the local player lost.
        middlePointFlippers[i].enabled = !localPlayerWon;
      }

      bool isChallengeMatch = !gameClient.offline && RuntimeConfiguration.Instance.IsChallengeMatch();
      bool isTournamentMatch = !gameClient.offline && RuntimeConfiguration.Instance.IsTournamentMatch();

      if (localPlayerWon) {
        SoundManager.Instance.PlayMenuSound(PoolSounds.Player_Win);
      } else {
        SoundManager.Instance.PlayMenuSound(PoolSounds.Player_Lose);
      }

      // Offline, challenge and tournament matches hide the local-multiplayer parts and mute the
      // credit sound, and replay is allowed only offline. Other online matches allow replay only
      // if the player can afford the match location.
      if (gameClient.offline || isChallengeMatch || isTournamentMatch) {
        DisableAll(disableInLocalMultiplayer);
        creditArrivingSound.volume = 0;
        replayButton.interactable = gameClient.offline;
      } else {
        replayButton.interactable = WELTADORServer.Instance.CanPlayerAffordLocation(RuntimeConfiguration.Instance.matchLocation);
      }
    } else {
      // A canceled match hides its own set of parts and always allows replay.
      DisableAll(disableInCanceledMatches);
      creditArrivingSound.volume = 0;
      replayButton.interactable = true;
    }
  }

  public void OnCreditsArriving() {
    if (gameClient.offline) {
      return;
    }
    creditArrivingSound.Play();
  }

  public void OnSwitchingToOwnPlayer() {
    if (localPlayerWon) {
      return;
    }
    DisableAll(winnerEffects);
  }

  /// <summary>
  /// Hides by disabling every Image and Text under each object, leaving the GameObjects themselves
  /// active.
  /// </summary>
  private static void DisableAll(GameObject[] allGos) {
    for (int i = 0; i < allGos.Length; i++) {
      GameObject go = allGos[i];
      DisableAll<Image>(go);
      DisableAll<Text>(go);
    }
  }

  private static void DisableAll<T>(GameObject go) where T : Behaviour {
    T[] components = go.GetComponentsInChildren<T>();
    for (int j = 0; j < components.Length; j++) {
      components[j].enabled = false;
    }
  }

  public override void Start() {
    base.Start();
  }

  /// <summary>
  /// Left empty so the back button cannot dismiss the result screen.
  /// </summary>
  public override void OnBackButton() {
  }
}
