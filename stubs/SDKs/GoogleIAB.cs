// Stand-in for Prime31's Google IAB (Android in-app billing) plugin: no store and no network. Billing answers unpaid:
// purchaseProduct always fails, so the stand-in never completes a purchase. queryInventory answers with the products in
// GoogleIAB.products (the store's listing, SDKs/Data/store_products.json) and the purchases the store holds. The store holds a purchase only
// when code outside stubs/ raises GoogleIABManager.RaisePurchaseSucceeded; consumeProduct then consumes it.
// The plugin's answers arrive on a later frame (through Loom), as on a device; the Raise* methods raise their event at once.
using System;
using System.Collections.Generic;
using UnityEngine;

public class GooglePurchase
{
    public string productId { get; set; }
    public string originalJson { get; set; }
    public string signature { get; set; }
}

public class GoogleSkuInfo
{
    public string productId { get; set; }
    public string title { get; set; }
    public string description { get; set; }
    public string price { get; set; }
    public string priceCurrencyCode { get; set; }
}

public static class GoogleIAB
{
    public static readonly List<GoogleSkuInfo> products = Newtonsoft.Json.JsonConvert.DeserializeObject<List<GoogleSkuInfo>>(
        new System.IO.StreamReader(typeof(GoogleIAB).Assembly.GetManifestResourceStream("SDKs.Data.store_products.json")).ReadToEnd());
    internal static readonly List<GooglePurchase> owned = new List<GooglePurchase>();

    public static void init(string publicKey) { }

    static void Later(Action answer)
    {
        Loom runner = Loom.Current;   // makes sure the object that runs the queue exists
        Loom.QueueOnMainThread(answer);
    }

    public static void queryInventory(string[] skus)
    {
        List<GoogleSkuInfo> found = products.FindAll(p => Array.IndexOf(skus, p.productId) >= 0);
        List<GooglePurchase> purchases = new List<GooglePurchase>(owned);
        Later(() => GoogleIABManager.RaiseQueryInventorySucceeded(purchases, found));
    }

    public static void purchaseProduct(string sku, string developerPayload)
    {
        Later(() => GoogleIABManager.RaisePurchaseFailed("Unable to buy item: billing is not available (" + sku + ")", 3));
    }

    public static void consumeProduct(string sku)
    {
        GooglePurchase purchase = owned.Find(p => p.productId == sku);
        if (purchase == null) Later(() => GoogleIABManager.RaiseConsumePurchaseFailed("Item not owned: " + sku));
        else
        {
            owned.Remove(purchase);
            Later(() => GoogleIABManager.RaiseConsumePurchaseSucceeded(purchase));
        }
    }
}

public class GoogleIABManager : MonoBehaviour
{
    public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
    public static event Action<string> queryInventoryFailedEvent;
    public static event Action<GooglePurchase> purchaseSucceededEvent;
    public static event Action<string, int> purchaseFailedEvent;
    public static event Action<GooglePurchase> consumePurchaseSucceededEvent;
    public static event Action<string> consumePurchaseFailedEvent;

    public static void RaiseQueryInventorySucceeded(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus)
    {
        if (queryInventorySucceededEvent != null) queryInventorySucceededEvent(purchases, skus);
    }

    public static void RaiseQueryInventoryFailed(string error)
    {
        if (queryInventoryFailedEvent != null) queryInventoryFailedEvent(error);
    }

    // The store now holds this purchase (until it is consumed).
    public static void RaisePurchaseSucceeded(GooglePurchase purchase)
    {
        GoogleIAB.owned.Add(purchase);
        if (purchaseSucceededEvent != null) purchaseSucceededEvent(purchase);
    }

    public static void RaisePurchaseFailed(string error, int response)
    {
        if (purchaseFailedEvent != null) purchaseFailedEvent(error, response);
    }

    public static void RaiseConsumePurchaseSucceeded(GooglePurchase purchase)
    {
        if (consumePurchaseSucceededEvent != null) consumePurchaseSucceededEvent(purchase);
    }

    public static void RaiseConsumePurchaseFailed(string error)
    {
        if (consumePurchaseFailedEvent != null) consumePurchaseFailedEvent(error);
    }
}
