using System.Globalization;

public static class CreditFormatter
{
    /// <summary>
    /// Whole credits with thousands separators, e.g. 12500 gives "12,500".
    /// </summary>
    public static string Format(decimal amount)
    {
        return amount.ToString("#,0", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Two decimals, e.g. 0.99 gives "0.99".
    /// </summary>
    public static string FormatWithDecimals(decimal amount)
    {
        return amount.ToString("#,0.00", CultureInfo.InvariantCulture);
    }
}
