/*
 * Holds a game state, an achievement, 10 required wins and 2 allowed losses.
 */
using UnityEngine;

public class SteamTournamentProgress : MonoBehaviour{
    public GameState gameState;
    public SteamAchievements achievement;
    public int requiredWins = 10;
    public int maxLosses = 2;
}
