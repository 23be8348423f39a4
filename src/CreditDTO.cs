using System.Collections.Generic;
using System.Linq;

public class CreditDTO
{
    public CreditType type;
    public decimal amount;

    /// <summary>
    /// True when, for every credit type needed, the credits held of that type add up to at least the
    /// amount needed.
    /// </summary>
    public static bool Contains(List<CreditDTO> have, List<CreditDTO> need)
    {
        return need.All(n => have.Where(h => h.type == n.type).Sum(h => h.amount) >= n.amount);
    }
}
