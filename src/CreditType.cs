/// <summary>
/// Kinds of credit; CreditDTO.Contains sums the held amounts per type.
/// </summary>
public enum CreditType
{
    Coins
}
