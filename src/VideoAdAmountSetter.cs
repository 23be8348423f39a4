/*
 * Shows the formatted video-ad reward amount from server settings once authentication has
 * connected.
 */
using UnityEngine;
using UnityEngine.UI;

public class VideoAdAmountSetter : MonoBehaviour
{
    Text text;

    void Start()
    {
        text = GetComponent<Text>();

        Authenticator.Instance.RunWhenConnected(SetAmount);
    }

    void SetAmount()
    {
        text.text = CreditFormatter.Format(WELTADORServer.Instance.serverSettings.videoAdAwardAmount);
    }
}
