/*
 * Declares a component whose only method is an empty Update.
 */
using UnityEngine;

public class SteamStatsResetter : MonoBehaviour
{
    void Update()
    {
    }
}
