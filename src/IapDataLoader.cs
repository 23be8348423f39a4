/*
 * Loads the in-app purchase catalog and store prices once the server connection is ready, and lets
 * callers run code when that is done. StartConnecting blocks double starts, then waits on
 * Authenticator, takes the server's catalog, builds product IDs and initializes the Reign purchase
 * manager. On success it awards interrupted purchases and, after half a second, requests product
 * info; each failed request is retried until maxInitAttempts is reached. The price callback keeps
 * only products the store knows and copies their formatted prices, and Done then sets DataFetched
 * and fires the queued OnDataFetched handlers.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using IceEngine;
using Reign;

public class IapDataLoader : MonoBehaviour {
    const string iosSharedSecret = "YOUR_IOS_SHARED_SECRET";
    const string googlePlayPublicKey = @"YOUR_GOOGLE_PLAY_PUBLIC_KEY"; // Google Play provides the key on your Developer Console under Services & APIs
    /// <summary>
    /// Each retry waits 0.5 s before the next request, so 50 attempts take at least about 25
    /// seconds before the loader gives up.
    /// </summary>
    const int maxInitAttempts = 50;
    StateChange OnDataFetched;
    /// <summary>
    /// Set when fetching starts and never cleared in this class, so any later StartConnecting call
    /// returns at once.
    /// </summary>
    bool IsFetching;

    public List<IAPDTO> data;

    // turn Testing to true if you want to make test purchases
    public static bool Testing;
    static IapDataLoader s_Instance = null;
    /// <summary>
    /// Finds the component on the ScreenManager object; if there is none, adds it there, together
    /// with a ReignServices component when that is also missing.
    /// </summary>
    public static IapDataLoader Instance {
        get{
            if(s_Instance == null){
                s_Instance = ScreenManager.Instance.gameObject.GetComponent<IapDataLoader>();
            }
            if(s_Instance == null){
                GameObject go = ScreenManager.Instance.gameObject;
                if(!go.GetComponent<ReignServices>())
                    go.AddComponent<ReignServices>();
                s_Instance = go.AddComponent<IapDataLoader>();
            }
            return s_Instance;
        }
    }

    public bool DataFetched { get; private set; }

    int amountTriedInit = 0;

    void Start() {
        StartConnecting();
    }

    /// <summary>
    /// Runs s immediately when the data is already fetched; otherwise queues it on OnDataFetched
    /// and starts fetching if that has not begun.
    /// </summary>
    public void RunWhenConnected(StateChange s) {
        if (DataFetched)
            s();
        else {
            OnDataFetched += s;
            StartConnecting();
        }
    }

    public void StartConnecting() {
        if (IsFetching)
            return;
        IsFetching = true;
        FetchDataReign();
    }

    void FetchDataReign() {
        Authenticator.Instance.RunWhenConnected(() => {
            // The catalog comes from the server, and each entry's consumable flag picks the store
            // purchase type.
            data = WELTADORServer.Instance.iapCatalog;
            InAppPurchaseID[] productIDs = data.Select(
                d => new InAppPurchaseID(d.id, d.cost, d.currencySymbol, d.consumable ? InAppPurchaseTypes.Consumable : InAppPurchaseTypes.NonConsumable)
                ).ToArray();
            InAppPurchaseDesc desc = prepareDesc(productIDs);
            InAppPurchaseManager.Init(desc, createdCallback);
        });
    }

    /// <summary>
    /// Builds prices from the catalog cost without asking any store, then finishes at once through
    /// Done.
    /// </summary>
    void FetchDataSteam() {
        Authenticator.Instance.RunWhenConnected(() => {
            data = WELTADORServer.Instance.iapCatalog;
            foreach (var info in data) {
                // prepend dollar sign to the formatted cost
                info.formattedCost = "$" + CreditFormatter.FormatWithDecimals(info.cost);
            }
            Done();
        });
    }

    void GetProductInfo() {
        // give apple some time
        StartCoroutine(StartInAWhile());        
    }

    /// <summary>
    /// The same product ID array goes to every platform's store API; Testing is taken from the
    /// static flag.
    /// </summary>
    InAppPurchaseDesc prepareDesc(InAppPurchaseID[] inAppIDs) {
        // initalise the InAppPurchaseManager with the product IDs and their settings
        InAppPurchaseDesc desc = new InAppPurchaseDesc {
            Testing = Testing,
            ClearNativeCache = true,
            Editor_InAppIDs = inAppIDs,
            WinRT_InAppPurchaseAPI = InAppPurchaseAPIs.MicrosoftStore,
            WinRT_MicrosoftStore_InAppIDs = inAppIDs,
            WP8_InAppPurchaseAPI = InAppPurchaseAPIs.MicrosoftStore,
            WP8_MicrosoftStore_InAppIDs = inAppIDs,
            BB10_InAppPurchaseAPI = InAppPurchaseAPIs.BlackBerryWorld,
            BB10_BlackBerryWorld_InAppIDs = inAppIDs,
            iOS_InAppPurchaseAPI = InAppPurchaseAPIs.AppleStore,
            iOS_AppleStore_InAppIDs = inAppIDs,
            iOS_AppleStore_SharedSecretKey = iosSharedSecret, // You got this from App Store Connect
            Android_InAppPurchaseAPI = InAppPurchaseAPIs.GooglePlay,
            Android_GooglePlay_InAppIDs = inAppIDs,
            Android_GooglePlay_Base64Key = googlePlayPublicKey,
            Android_Amazon_InAppIDs = inAppIDs,
            Android_Samsung_InAppIDs = inAppIDs,
            Android_Samsung_ItemGroupID = string.Empty // You got this from Samsung's Seller Portal
        };
        return desc;
    }

    /// <summary>
    /// When initialization fails nothing else happens, so DataFetched stays false and queued
    /// handlers do not run.
    /// </summary>
    void createdCallback(bool succeeded) {
        if (succeeded) {
            // award any purchases that were interrupted last time
            InAppPurchaseManager.MainInAppAPI.AwardInterruptedPurchases(awardInterruptedPurchases);
            GetProductInfo();
        }
    }

    IEnumerator StartInAWhile() {
        yield return new WaitForSeconds(0.5f);
        InAppPurchaseManager.MainInAppAPI.GetProductInfo(productInfoCallback);
    }

    /// <summary>
    /// Only logs the outcome; an index of -1 is treated as the ID not being found among the
    /// registered products.
    /// </summary>
    void awardInterruptedPurchases(string inAppID, bool succeeded) {
        // get the index of the product that was interrupted
        int index = InAppPurchaseManager.MainInAppAPI.GetAppIndexForAppID(inAppID);
        if (index != -1) {
            Debug.Log("Interrupted Restore Status: " + inAppID + ": " + succeeded + " Index: " + index);
        } else {
            Debug.Log("GetAppIndexForAppID for " + inAppID + " returned -1");
        }
    }

    void productInfoCallback(InAppPurchaseInfo[] priceInfos, bool succeeded) {
        if (succeeded) {
            // Drops catalog entries that the store returned no info for, so the FirstOrDefault in
            // the next loop always finds a match. For example, catalog A, B, C with store info for
            // A and C leaves A and C.
            data = data.Where(d => priceInfos.FirstOrDefault(p => p.ID == d.id) != null).ToList();
            foreach (var d in data) {
                d.formattedCost = priceInfos.FirstOrDefault(p => p.ID == d.id).FormattedPrice;
                // this fixes an Android error where euro sign is in front of amount, instead of after amount.
                if (d.formattedCost.StartsWith("€")) {
                    // Example: "€4,99" becomes "4,99€".
                    d.formattedCost = d.formattedCost.Substring(1) + "€";
                }
            }
            Done();
        } else {
            // The first failure sets the count to 1; retries continue while it is below 50, so 50
            // requests fail in all before the loader stops.
            amountTriedInit++;
            if (amountTriedInit < maxInitAttempts)
                GetProductInfo();
            else
                Debug.Log("Get Price Info Failed for " + amountTriedInit + " times, no longer trying");
        }
    }

    /// <summary>
    /// DataFetched is set before the handlers run, so a handler that calls RunWhenConnected runs at
    /// once instead of being queued again.
    /// </summary>
    void Done() {
        DataFetched = true;
        if (OnDataFetched != null)
            OnDataFetched();
    }
    public delegate void StateChange();
}
