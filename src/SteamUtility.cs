/*
 * Declares two static achievement methods with empty bodies, so calling them does nothing.
 */
using UnityEngine;

public class SteamUtility
{
	public static void SetAchievement(SteamAchievements ach)
	{
	}

	public static void ShowProgressIndicatorAtHalfway(SteamAchievements ach, uint currentValue, int latestRaise, uint neededForAch)
	{
	}

}
