using UnityEngine;
using UnityEngine.UI;
using NorvaDex;

/// <summary>
/// This behaviour has no members.
/// </summary>
public class GameCenterNameSetter : MonoBehaviour
{
}
