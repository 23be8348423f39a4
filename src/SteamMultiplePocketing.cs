/*
 * Declares a component whose only method is an empty Start.
 */
using UnityEngine;

public class SteamMultiplePocketing : MonoBehaviour{
    void Start(){
    }
}
