/*
 * Main menu scene whose buttons play a click sound and push the versus, offline or
 * friend-challenge scene. After Start marks the game state ready, a coroutine waits to the end of
 * the frame. If the Authenticator is not yet connected, it shows a waiting popup with back
 * disabled and pops all popups once the connection is made. OnDisable and OnEnable together detect
 * a return to this menu: only an enable that follows a disable resumes the game state and updates
 * seen challenges.
 */
using IceEngine;
using System;
using System.Collections;
using UnityEngine;

public class MainMenuScene : GameScreen 
{
    private GameState gameState;
    private bool wasDisabled;   
    
    void Awake()
    {
        // Found in Awake, which runs before the first OnEnable and before Start, both of which use
        // it.
        gameState= GameObject.FindObjectOfType<GameState>();
    }

    public override void Start()
    {
        base.Start();
        gameState.SceneReady();

        StartCoroutine(StartPopup());
    }

    private IEnumerator StartPopup() {
        yield return new WaitForEndOfFrame();
        if (!Authenticator.Instance.IsConnected)
        {
            string content = Translate.String("#CONNECTING_POPUP_CONTENT");
            string title = Translate.String("#CONNECTING_POPUP_TITLE");
            OkCancelPopup popup = (OkCancelPopup)ScreenManager.Instance.PushPopup("PopupWaitingNoAvatar", title, content, string.Empty);
            popup.backButtonDisabled = true;
            yield return new WaitForEndOfFrame();
            Authenticator.Instance.RunWhenConnected(delegate() { ScreenManager.Instance.PopAllActivePopups(); });
        }
    }

    public void OnPlayOnline()
    {
        SoundManager.Instance.PlayMenuSound(PoolSounds.Menu_Button_Click);
        ScreenManager.Instance.PushScene("VersusScene");
    }

    public void OnPlayOffline()
    {
        SoundManager.Instance.PlayMenuSound(PoolSounds.Menu_Button_Click);
        ScreenManager.Instance.PushScene("OfflineScene");
    }

    public void OnChallengeFriend()
    {
        SoundManager.Instance.PlayMenuSound(PoolSounds.Menu_Button_Click);
        ScreenManager.Instance.PushScene("PlayFriendsScene");
    }
        
    void OnDestroy()
    {
        Application.Quit();
    }

    public override void OnDisable()
    {
        base.OnDisable();

        // Set once and never cleared, so every later enable is treated as a return to the menu.
        wasDisabled = true;
    }

    public override void OnEnable()
    {
        base.OnEnable();

        if (wasDisabled)
        {
            gameState.SceneResumed();

            ChallengeManager.Instance.UpdateSeenChallenges();
        }
    }

}
