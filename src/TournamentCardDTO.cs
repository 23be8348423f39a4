using System.Collections.Generic;

/// <summary>
/// A player's entry in a tournament: wins and losses so far and what claiming would pay now.
/// </summary>
public class TournamentCardDTO
{
    public long id;
    public int wins;
    public int losses;
    public List<CreditDTO> currentWinnings;
    public bool canWinningsBeClaimed;
}
