using System.Collections.Generic;

/// <summary>
/// Answer to claiming tournament winnings; state is a TournamentRegisterStatus.
/// </summary>
public class WinningsDTO
{
    public int state;
    public List<CreditDTO> winnings;
}
