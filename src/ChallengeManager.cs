using System;
using IceEngine;
using UnityEngine;

/// <summary>
/// Counts the player's progress in each challenge type in PlayerPrefs.
/// </summary>
public class ChallengeManager : MonoBehaviour
{
    private static ChallengeManager instance;

    /// <summary>
    /// Uses an existing instance, or adds one to the ScreenManager object.
    /// </summary>
    public static ChallengeManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<ChallengeManager>();
                if (instance == null)
                {
                    instance = ScreenManager.Instance.gameObject.AddComponent<ChallengeManager>();
                }
            }
            return instance;
        }
    }

    public void ChallengeAchieved(ChallengeType type, int amount)
    {
        string key = ProgressKey(type);
        PlayerPrefs.SetInt(key, PlayerPrefs.GetInt(key, 0) + amount);
    }

    /// <summary>
    /// Logs the progress made since the last call and marks it seen.
    /// </summary>
    public void UpdateSeenChallenges()
    {
        foreach (ChallengeType type in Enum.GetValues(typeof(ChallengeType)))
        {
            int progress = PlayerPrefs.GetInt(ProgressKey(type), 0);
            int seen = PlayerPrefs.GetInt(SeenKey(type), 0);
            if (progress != seen)
            {
                Debug.Log("Challenge " + type + ": " + progress + " (+" + (progress - seen) + ")");
                PlayerPrefs.SetInt(SeenKey(type), progress);
            }
        }
    }

    private static string ProgressKey(ChallengeType type)
    {
        return "Challenge" + type;
    }

    private static string SeenKey(ChallengeType type)
    {
        return "ChallengeSeen" + type;
    }
}
