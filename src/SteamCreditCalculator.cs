using UnityEngine;

/// <summary>
/// Has an empty credit callback taking a type and amount, and an empty Update.
/// </summary>
public class SteamCreditCalculator : MonoBehaviour
{
    public void CreditsGained(CreditType type, decimal amount)
    {
    }

    void Update()
    {
    }
}
