/*
 * Polls the server singleton every 0.3 seconds for redeemed assistance. When some is found, it
 * shows a welcome-back popup with the formatted amount, tells the game state inventory arrived,
 * then clears the server's assistance data. Polling starts only once the authenticator reports a
 * connection and the object is still active.
 */
using System.Collections;
using UnityEngine;
using IceEngine;

public class AssistanceChecker : MonoBehaviour
{
    private WELTADORServer server;
    private GameState gameState;

    void Awake() {
        gameState = FindObjectOfType<GameState>();
    }

    IEnumerator CheckForAssistance() {
        while (true) {
            yield return new WaitForSeconds(0.3f);

            if (server.assistanceRedeemed != null)
            {
                // Skipping while another popup is open leaves the assistance data in place, so it
                // is retried on the next tick.
                if(ScreenManager.Instance.HasActivePopups()) continue;

                var popup = (PurchaseConfirmPopup) ScreenManager.Instance.PushPopup("PopupWelcomeBack", "#WELCOME_BACK_TITLE", "#WELCOME_BACK_CONTENT");
                decimal amount = server.assistanceRedeemed.amount;
                popup.costText.text = CreditFormatter.Format(amount);

                gameState.InventoryReceived();
                server.ResetAssistanceData();
            }
        }
    }

    void OnEnable() {
        if (server == null) {
            server = WELTADORServer.Instance;
        }

        Authenticator.Instance.RunWhenConnected(delegate() {
            if (gameObject.activeInHierarchy) {
                StartCoroutine(CheckForAssistance());
            }
        });
    }
}
