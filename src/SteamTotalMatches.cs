/*
 * Holds an achievement and a needed amount; its Start is empty.
 */
using UnityEngine;

public class SteamTotalMatches : MonoBehaviour{
    public SteamAchievements achievement;
    public int amountNeeded;
    void Start(){
    }
}
