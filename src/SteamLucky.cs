/*
 * Declares an empty component; its imports are its only content.
 */
using IceEngine;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SteamLucky : MonoBehaviour{
}
