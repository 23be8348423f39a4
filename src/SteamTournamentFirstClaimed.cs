/*
 * Holds a reference to a game state, with no methods.
 */
using UnityEngine;

public class SteamTournamentFirstClaimed : MonoBehaviour{
    public GameState gameState;
}
