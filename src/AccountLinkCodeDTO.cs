/// <summary>
/// Holds a single public string, code, as plain data with no behaviour.
/// </summary>
public class AccountLinkCodeDTO
{
    public string code;
}
