using UnityEngine;

/// <summary>
/// Each child is one tab; only the active one is shown.
/// </summary>
public class TabBar : MonoBehaviour
{
    public void ActivateTab(int index)
    {
        for (int i = 0; i < transform.childCount; i++)
        {
            transform.GetChild(i).gameObject.SetActive(i == index);
        }
    }
}
