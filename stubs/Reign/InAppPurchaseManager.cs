// Stands in for Reign's in-app purchases (InAppPurchaseManager and its API): a store that knows the
// products it was initialised with and prices them from the given price and currency symbol.
using System;
using System.Globalization;
using System.Linq;

namespace Reign
{
    public enum InAppPurchaseTypes
    {
        NonConsumable,
        Consumable,
    }

    /// <summary>Only the stores the game names.</summary>
    public enum InAppPurchaseAPIs
    {
        AppleStore,
        GooglePlay,
        MicrosoftStore,
        BlackBerryWorld,
    }

    public class InAppPurchaseID
    {
        public string ID;
        public decimal Price;
        public string CurrencySymbol;
        public InAppPurchaseTypes Type;

        public InAppPurchaseID(string id, decimal price, string currencySymbol, InAppPurchaseTypes type)
        {
            ID = id;
            Price = price;
            CurrencySymbol = currencySymbol;
            Type = type;
        }
    }

    public class InAppPurchaseInfo
    {
        public string ID;
        public string FormattedPrice;
    }

    /// <summary>Per-platform settings; the stand-in store uses Editor_InAppIDs, as Reign does outside devices.</summary>
    public class InAppPurchaseDesc
    {
        public bool Testing;
        public bool ClearNativeCache;
        public InAppPurchaseID[] Editor_InAppIDs;
        public InAppPurchaseAPIs WinRT_InAppPurchaseAPI;
        public InAppPurchaseID[] WinRT_MicrosoftStore_InAppIDs;
        public InAppPurchaseAPIs WP8_InAppPurchaseAPI;
        public InAppPurchaseID[] WP8_MicrosoftStore_InAppIDs;
        public InAppPurchaseAPIs BB10_InAppPurchaseAPI;
        public InAppPurchaseID[] BB10_BlackBerryWorld_InAppIDs;
        public InAppPurchaseAPIs iOS_InAppPurchaseAPI;
        public InAppPurchaseID[] iOS_AppleStore_InAppIDs;
        public string iOS_AppleStore_SharedSecretKey;
        public InAppPurchaseAPIs Android_InAppPurchaseAPI;
        public InAppPurchaseID[] Android_GooglePlay_InAppIDs;
        public string Android_GooglePlay_Base64Key;
        public InAppPurchaseID[] Android_Amazon_InAppIDs;
        public InAppPurchaseID[] Android_Samsung_InAppIDs;
        public string Android_Samsung_ItemGroupID;
    }

    public static class InAppPurchaseManager
    {
        public static InAppPurchaseAPI MainInAppAPI { get; private set; }

        public static void Init(InAppPurchaseDesc desc, Action<bool> createdCallback)
        {
            MainInAppAPI = new InAppPurchaseAPI(desc.Editor_InAppIDs ?? new InAppPurchaseID[0]);
            createdCallback(true);
        }
    }

    public class InAppPurchaseAPI
    {
        readonly InAppPurchaseID[] ids;

        internal InAppPurchaseAPI(InAppPurchaseID[] ids)
        {
            this.ids = ids;
        }

        /// <summary>Calls back once per unfinished earlier purchase; this store has none.</summary>
        public void AwardInterruptedPurchases(Action<string, bool> restoreCallback)
        {
        }

        /// <summary>Prices as currency symbol + price with two decimals, e.g. "€4.99".</summary>
        public void GetProductInfo(Action<InAppPurchaseInfo[], bool> callback)
        {
            callback(ids.Select(id => new InAppPurchaseInfo
            {
                ID = id.ID,
                FormattedPrice = id.CurrencySymbol + id.Price.ToString("0.00", CultureInfo.InvariantCulture)
            }).ToArray(), true);
        }

        /// <summary>Index of the product in the initialised list, or -1.</summary>
        public int GetAppIndexForAppID(string appID)
        {
            return Array.FindIndex(ids, id => id.ID == appID);
        }
    }
}
