using System.Collections.Generic;

/// <summary>
/// A place to play online; ids above 0 are tables, -42 is the tournament. playerAmount counts the
/// players waiting or playing there.
/// </summary>
public class LocationDTO
{
    public int id;
    public List<CreditDTO> entryFee;
    public int playerAmount;
}
