/// <summary>
/// A purchase in the catalogue; formattedCost is replaced by the store's localized price once known.
/// </summary>
public class IAPDTO
{
    public string id;
    public decimal cost;
    public string currencySymbol;
    public bool consumable;
    public string formattedCost;
}
