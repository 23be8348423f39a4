/*
 * Declares an empty component whose imports are its only content.
 */
using System;
using IceEngine;
using UnityEngine;
using Object = System.Object;

public class SteamChallengeCommandLineStarter : MonoBehaviour
{
	
}
