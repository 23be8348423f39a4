/// <summary>
/// Challenge kinds; ChallengeManager keys each one's PlayerPrefs counters by its member name.
/// </summary>
public enum ChallengeType
{
    EarnRewardCredits,
    FinishTournaments
}
