using System;
using IceEngine;
using UnityEngine;

/// <summary>
/// Counts down the time until coin assistance arrives and shows it under the popup's message.
/// </summary>
public class PopupAssistance : MonoBehaviour
{
    public TimeSpan waitingTime;

    PopupScreen popup;
    string message;

    public void Refresh()
    {
        if (popup == null)
        {
            popup = GetComponent<PopupScreen>();
            message = popup.content.text;
        }
        popup.content.text = message + "\n" + string.Format("{0:D2}:{1:D2}:{2:D2}", (int)waitingTime.TotalHours, waitingTime.Minutes, waitingTime.Seconds);
    }

    void Update()
    {
        if (popup == null)
        {
            return;
        }
        waitingTime -= TimeSpan.FromSeconds(Time.deltaTime);
        if (waitingTime < TimeSpan.Zero)
        {
            waitingTime = TimeSpan.Zero;
        }
        Refresh();
    }
}
