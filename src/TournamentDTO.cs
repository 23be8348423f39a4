/*
 * A listed tournament and the credits its participation fee costs.
 */
using System.Collections.Generic;

public class TournamentDTO
{
    public long id;
    public List<CreditDTO> participationFee;
}
