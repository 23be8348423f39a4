/*
 * Holds an integer limit and an achievement field, with no methods.
 */
using UnityEngine;

public class SteamPocketingStreak : MonoBehaviour{
    public int limit;
    public SteamAchievements achievement;
}
