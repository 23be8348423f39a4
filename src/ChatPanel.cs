using UnityEngine;

/// <summary>
/// The chat panel; hidden while a match is being played.
/// </summary>
public class ChatPanel : MonoBehaviour
{
    public static ChatPanel Instance { get; private set; }

    void Awake()
    {
        Instance = this;
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public void Show()
    {
        gameObject.SetActive(true);
    }
}
