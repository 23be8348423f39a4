/*
 * Shows the player's Steam friends as a list of lines under `content` and rebuilds that list every
 * three seconds while the scene lives. Start launches a coroutine that loops RecreateFriendsList.
 * That method destroys the current children of `content` and calls AddSteamFriends, which
 * instantiates one line prefab per immediate friend, or a single no-friends prefab when the count
 * is zero. The static gameState property finds the scene instance on first use and returns its
 * editor-assigned GameState, or null with a warning when no instance exists.
 */
using UnityEngine;
using CnControls;
using System.Collections.Generic;
using System.Collections;
using IceEngine;
using UnityEngine.UI;

public class ChallengeScene : GameScreen
{
    public GameState gameStateFromEditor;
    public GameObject linePrefab;
    public GameObject noFriendsPrefab;

    /// <summary>
    /// Cached on the first read of gameState and stays null until that property finds an instance.
    /// </summary>
    private static ChallengeScene singleton;
    public static GameState gameState
    {
        get
        {
            if (singleton == null)
            {
                singleton = GameObject.FindObjectOfType<ChallengeScene>();
                if (singleton == null)
                {
                    Debug.LogWarning("ChallengeScene.gameState called from outside the Challenge scene");
                    return null;
                }
            }
            return singleton.gameStateFromEditor;
        }
    }
    public GameObject content;

    public override void Start()
    {
        base.Start();

        StartCoroutine(KeepRefreshingFriendsList());
    }

    private IEnumerator KeepRefreshingFriendsList() {
        while (true) {
            // Unity's overloaded equality makes a destroyed component compare equal to null, so
            // the loop ends once the scene object is gone.
            if (this == null) {
                break;
            }
			RecreateFriendsList();
            yield return new WaitForSeconds(3);
        }
    }

    private void RecreateFriendsList()
    {
        // Remove the previously instantiated list
        foreach(Transform child in content.transform) {
            GameObject go = child.gameObject;
            // Destroy is deferred, so deactivating first takes the old line out of view and layout
            // while the new lines are added in the same frame.
            go.SetActive(false);
            Destroy(go);
        }
        AddSteamFriends();
    }



    /// <summary>
    /// One line per friend of the player, or the no-friends line when there is none.
    /// </summary>
    private void AddSteamFriends ()
    {
        // The same flags are passed to GetFriendByIndex below, so index i refers to the same
        // filtered list that was counted.
        var flags = Steamworks.EFriendFlags.k_EFriendFlagImmediate;
        int count = Steamworks.SteamFriends.GetFriendCount(flags);
        if (count == 0)
        {
            Instantiate(noFriendsPrefab, content.transform);
        }
        for (int i = 0; i < count; i++)
        {
            GameObject line = Instantiate(linePrefab, content.transform);
            line.GetComponent<ChatLine>().text.text = Steamworks.SteamFriends.GetFriendPersonaName(Steamworks.SteamFriends.GetFriendByIndex(i, flags));
        }
    }
}
