/*
 * Settings the server sends at login, with the coin-assistance wait exposed as a TimeSpan.
 */
using System;

public class ServerSettingsDTO
{
    public string serverName;
    public int linkDeviceCodeLength;
    public decimal videoAdAwardAmount;
    public double coinAssistanceWaitingSeconds;

    public TimeSpan CoinAssistanceWaitingTime
    {
        get { return TimeSpan.FromSeconds(coinAssistanceWaitingSeconds); }
    }
}
