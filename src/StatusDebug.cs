using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows the latest connection status message on the Text beside it.
/// </summary>
public class StatusDebug : MonoBehaviour
{
    public void ShowMessage(string msg)
    {
        GetComponent<Text>().text = msg;
    }
}
