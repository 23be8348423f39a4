/*
 * Shows one player's name in a UI Text, chosen by which side of the screen this label sits on.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerNameSetter : MonoBehaviour
{
    Text text;
    RuleMachine ruleMachine;
    public bool isAtLeft;
    IGameClient gameClient;
    MatchConnectorServer server;

	void Awake ()
    {
        text = GetComponent<Text>();
        ruleMachine = FindObjectOfType<RuleMachine>();

        text.text = string.Empty;

        IngameScene.gameState.OnNetworkStarted += delegate(GameObject versionRoot)
        {
            gameClient = versionRoot.GetComponent<IGameClient>();
            server = versionRoot.GetComponent<MatchConnectorServer>();
        };
    }

    public void UpdateName()
    {
        int index;
        // UpdateName needs OnNetworkStarted to have fired first, or gameClient and server are
        // still null.
        if (gameClient.offline)
        {
            index = isAtLeft ? 0 : 1;
        }
        else
        {
            // Online, active == isAtLeft picks player 0. For example, active false with isAtLeft
            // true gives index 1.
            index = server.active == isAtLeft ? 0 : 1;
        }

        text.text = ruleMachine.GetPlayer(index).name;
    }
}
