/// <summary>
/// A player's experience and level; experienceAwarded is what the last match gave, 0 until its result
/// is in.
/// </summary>
public class RankDTO
{
    public int experience;
    public int level;
    public int experienceAwarded;
}
