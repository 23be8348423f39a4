/*
 * Holds an achievement and a needed win count (default 5); Start is empty.
 */
using UnityEngine;

public class SteamConsecutiveWins : MonoBehaviour{
    public SteamAchievements achievement;
    public int winsNeeded = 5;
    void Start(){
    }
}
