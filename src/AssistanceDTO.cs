/// <summary>
/// Coin assistance: whether one is on its way and in how many seconds; redeemed holds what the
/// server just paid, or null.
/// </summary>
public class AssistanceDTO
{
    public bool isComing;
    public double SecondsUntil;
    public CreditDTO redeemed;
}
