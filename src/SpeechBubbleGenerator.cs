using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows a chat message in a speech bubble for a few seconds.
/// </summary>
public class SpeechBubbleGenerator : MonoBehaviour
{
    public Text text;
    public float secondsShown = 3f;

    float hideAt;

    /// <summary>
    /// Shows the translated text "#CHAT_" + messageIndex; dtoId names the chat pack it came from.
    /// </summary>
    public void ShowBubble(long dtoId, int messageIndex)
    {
        text.text = Translate.String("#CHAT_" + messageIndex);
        text.gameObject.SetActive(true);
        hideAt = Time.time + secondsShown;
    }

    void Update()
    {
        if (Time.time >= hideAt)
        {
            text.gameObject.SetActive(false);
        }
    }
}
