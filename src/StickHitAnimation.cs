/*
 * Plays the cue stick's pull-and-hit animation and shows or hides the stick. When a hit animation
 * starts, the stick snaps to the recorded hit angle and pulls back. It strikes at once if the
 * server has already accepted the replay or the client is older than V3; otherwise it waits for
 * OnReplayAccepted. Init decides on which turns this stick is visible. OnHitMidway and the held
 * mouse button set the playback speed, and HitDone hides the stick and reports back to the game
 * state.
 */
using UnityEngine;

public class StickHitAnimation : MonoBehaviour {
    GameState gameState;
    SpriteRenderer[] allRenderers;

    Animator anim;

    Replay replay;
    float latestBaseSpeed;

    Aiming aiming;

    /// <summary>
    /// Stays false until OnNetworkStarted reports the client's version.
    /// </summary>
    bool atLeastV3 = false;

    void Awake() {
        gameState = IngameScene.gameState;
        anim = GetComponent<Animator>();
        allRenderers = GetComponentsInChildren<SpriteRenderer>();

        aiming = GetComponent<Aiming>();

        gameState.OnNetworkStarted += (GameObject versionRoot) => {
            atLeastV3 = versionRoot.GetComponent<IGameClient>().AtLeastV3();
        };

        gameState.OnHitAnimStarted += () => {
            if (enabled) {
                Debug.Log("Starting hit animation");
                if (replay == null) {
                    replay = FindObjectOfType<Replay>();
                }

                InstantlyUpdatePosAndRotation();

                // Speed restarts at 1 for the pull phase; OnHitMidway later replaces it with the
                // hit strength.
                latestBaseSpeed = anim.speed = 1f;
                anim.ResetTrigger("Hit");
                anim.ResetTrigger("HitCanceled");
                anim.SetTrigger("Pull");

                if (replay.current.ServerAccepted || !atLeastV3) {
                    anim.SetTrigger("Hit");
                }
            }
        };

        gameState.OnSceneReady += Init;
        gameState.OnReplayAccepted += () => {
            anim.SetTrigger("Hit");
        };
    }

    void Init() {
        GameState.StateChange activate = () => {
            SetActive(true);
        };

        GameState.StateChange deactivate = () => {
            SetActive(false);
        };

        gameState.OnNetworkStarted += (GameObject versionRoot) => {
            IGameClient client = versionRoot.GetComponent<IGameClient>();
            // Online or single player, the stick shows on its owner's realtime and replay turns
            // and hides on the other player's. In local multiplayer only the local stick
            // subscribes, showing on both players' realtime turns and hiding at game start.
            if (!client.offline || client.singlePlayer) {//Online or local single player
                if (aiming.isMine) {
                    gameState.OnMyRealtimeStarted += activate;
                    gameState.OnMyReplayStarted += activate;

                    gameState.OnOtherPlayersRealtimeStarted += deactivate;
                    gameState.OnOtherPlayersReplayStarted += deactivate;
                }
                else {
                    gameState.OnMyRealtimeStarted += deactivate;
                    gameState.OnMyReplayStarted += deactivate;

                    gameState.OnOtherPlayersRealtimeStarted += activate;
                    gameState.OnOtherPlayersReplayStarted += activate;
                }
            }
            else {//Local multiplayer
                if (aiming.isMine) {
                    gameState.OnMyRealtimeStarted += activate;
                    gameState.OnOtherPlayersRealtimeStarted += activate;

                    gameState.OnGameStarted += deactivate;
                }
            }
        };

        Debug.Log(gameObject.name + " StickHitAnimation.Init ready");
        // The stick starts hidden until a turn event activates it.
        deactivate();
    }

    void InstantlyUpdatePosAndRotation() {
        Vector3 eulerAngle = transform.eulerAngles;
        eulerAngle.z = replay.current.hitAngle;
        transform.eulerAngles = eulerAngle;
        aiming.UpdatePos();
    }

    void SetActive(bool active) {
        // enabled also gates Update and the hit-start handler, so a hidden stick ignores hit
        // events.
        enabled = active;
        for (int c = 0; c < allRenderers.Length; ++c) {
            allRenderers[c].enabled = active;
        }
    }

    public void HitDone() {
        SetActive(false);

        gameState.HitAnimDone();
    }

    public void OnHitMidway() {
        latestBaseSpeed = anim.speed = replay.current.hitStrength;
    }

    void Update() {
        if (!enabled) {
            return;
        }

        if (Input.GetMouseButton(0)) {
            if (replay == null) {
                replay = FindObjectOfType<Replay>();
            }
            // Holding the mouse button scales the base speed; base 0.8 with a speeded-up rate of 3
            // gives 2.4.
            anim.speed = latestBaseSpeed * replay.speededUpRate;
        }
        else {
            anim.speed = latestBaseSpeed;
        }
    }

    public void Rollback() {
        // HitCanceled stays set until the next hit start resets it.
        anim.SetTrigger("HitCanceled");
    }
}
