/*
 * Holds a game state, an achievement and a needed amount; Start is empty.
 */
using UnityEngine;

public class SteamTournamentMatchesCompleted : MonoBehaviour{
    public GameState gameState;
    public SteamAchievements achievement;
    public int amountNeeded;
    
    void Start(){
    }
}
