/// <summary>
/// State of a device link code; Pending while the code waits to be entered on the other device.
/// </summary>
public enum LinkingStatus
{
    Pending,
    Success,
    Failed,
    CodeExpired,
    FailedSteamAlreadyExists,
    FailedAlreadyLinkedAccounts
}
