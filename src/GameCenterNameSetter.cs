/*
 * Declares a MonoBehaviour component that has no members.
 */
using UnityEngine;
using UnityEngine.UI;
using IceEngine;

public class GameCenterNameSetter : MonoBehaviour
{
}
