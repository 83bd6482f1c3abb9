// Stand-in for Stan's Assets' Google Play billing (AndroidInAppPurchaseManager, its client and
// inventory, BillingResult, GooglePurchaseTemplate, GoogleProductTemplate, AndroidIAPSecurity),
// written from its callers. It answers unpaid: no purchase goes through. Product details come
// from products.json in the data folder.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public class GooglePurchaseTemplate
{
    public string SKU { get; set; }
    public string OrderId { get; set; }
    public string OriginalJson { get; set; }
    public string Signature { get; set; }
}

public class GoogleProductTemplate
{
    public string SKU { get; set; }
    public float Price { get; set; }
    public string PriceCurrencyCode { get; set; }
    public long PriceAmountMicros { get; set; }
}

public class BillingResult
{
    public const int OK = 0;
    public const int UserCancelled = 1;
    public const int ItemNotOwned = 8;

    public BillingResult(int response, string message, GooglePurchaseTemplate purchase)
    {
        Response = response;
        Message = message;
        Purchase = purchase;
    }

    public int Response { get; private set; }
    public string Message { get; private set; }
    public GooglePurchaseTemplate Purchase { get; private set; }

    public bool IsSuccess
    {
        get { return Response == OK; }
    }
}

public class AndroidInventory
{
    private readonly Dictionary<string, GooglePurchaseTemplate> _purchases = new Dictionary<string, GooglePurchaseTemplate>();
    private Dictionary<string, GoogleProductTemplate> _products = new Dictionary<string, GoogleProductTemplate>();

    /// <summary>
    /// For tests only (nothing in the game calls it): records a purchase as owned.
    /// </summary>
    public void AddPurchase(GooglePurchaseTemplate purchase)
    {
        _purchases[purchase.SKU] = purchase;
    }

    public bool IsProductPurchased(string sku)
    {
        return _purchases.ContainsKey(sku);
    }

    /// <summary>Null when the product is not owned.</summary>
    public GooglePurchaseTemplate GetPurchaseDetails(string sku)
    {
        GooglePurchaseTemplate purchase;
        return _purchases.TryGetValue(sku, out purchase) ? purchase : null;
    }

    /// <summary>An unknown product answers a template with empty values.</summary>
    public GoogleProductTemplate GetProductDetails(string sku)
    {
        GoogleProductTemplate product;
        return _products.TryGetValue(sku, out product) ? product : new GoogleProductTemplate { SKU = sku, PriceCurrencyCode = string.Empty };
    }

    internal void LoadProducts()
    {
        _products = new Dictionary<string, GoogleProductTemplate>();
        foreach (KeyValuePair<string, ProductSetting> pair in ServiceDataFile.Read<Dictionary<string, ProductSetting>>("products.json"))
        {
            _products[pair.Key] = new GoogleProductTemplate { SKU = pair.Key, Price = pair.Value.Price, PriceCurrencyCode = pair.Value.Currency, PriceAmountMicros = pair.Value.Micros };
        }
    }

    internal bool Remove(string sku)
    {
        return _purchases.Remove(sku);
    }

    private class ProductSetting
    {
        public float Price { get; set; }
        public string Currency { get; set; }
        public long Micros { get; set; }
    }
}

public class AndroidInAppBillingClient
{
    public AndroidInAppBillingClient()
    {
        Inventory = new AndroidInventory();
    }

    public AndroidInventory Inventory { get; private set; }

    public void Connect()
    {
        AndroidInAppPurchaseManager.Raise(AndroidInAppPurchaseManager.ActionBillingSetupFinished, BillingResult.OK, "Setup successful", null);
    }

    public void RetrieveProducDetails()
    {
        Inventory.LoadProducts();
        AndroidInAppPurchaseManager.Raise(AndroidInAppPurchaseManager.ActionRetrieveProducsFinished, BillingResult.OK, "Products retrieved", null);
    }

    public void Purchase(string sku)
    {
        Debug.Log("Billing: purchase of " + sku + " not made (the stand-in answers unpaid)");
        AndroidInAppPurchaseManager.Raise(AndroidInAppPurchaseManager.ActionProductPurchased, BillingResult.UserCancelled, "User cancelled", new GooglePurchaseTemplate { SKU = sku });
    }

    public void Consume(string sku)
    {
        GooglePurchaseTemplate purchase = Inventory.GetPurchaseDetails(sku) ?? new GooglePurchaseTemplate { SKU = sku };
        bool owned = Inventory.Remove(sku);
        Debug.Log("Billing: consume " + sku + (owned ? "" : " (not owned)"));
        AndroidInAppPurchaseManager.Raise(AndroidInAppPurchaseManager.ActionProductConsumed, owned ? BillingResult.OK : BillingResult.ItemNotOwned, owned ? "Consumed" : "Item not owned", purchase);
    }
}

public static class AndroidInAppPurchaseManager
{
    private static AndroidInAppBillingClient _client;

    public static Action<BillingResult> ActionProductPurchased;
    public static Action<BillingResult> ActionProductConsumed;
    public static Action<BillingResult> ActionBillingSetupFinished;
    public static Action<BillingResult> ActionRetrieveProducsFinished;

    static AndroidInAppPurchaseManager()
    {
        Engine.OnReset(() => _client = null);
    }

    /// <summary>One client (and inventory) per run.</summary>
    public static AndroidInAppBillingClient Client
    {
        get
        {
            if (_client == null)
            {
                _client = new AndroidInAppBillingClient();
            }
            return _client;
        }
    }

    internal static void Raise(Action<BillingResult> action, int response, string message, GooglePurchaseTemplate purchase)
    {
        if (action != null)
        {
            action(new BillingResult(response, message, purchase));
        }
    }
}

public static class AndroidIAPSecurity
{
    /// <summary>
    /// True when the base64 signature is a valid RSA PKCS#1 v1.5 SHA-1 signature of the UTF-8 json
    /// under the base64 X.509 public key. Anything unreadable (such as a placeholder key) is false.
    /// </summary>
    public static bool Verify(string json, string signature, string base64Key)
    {
        try
        {
            using (RSA rsa = RSA.Create())
            {
                rsa.ImportSubjectPublicKeyInfo(Convert.FromBase64String(base64Key), out _);
                return rsa.VerifyData(Encoding.UTF8.GetBytes(json), Convert.FromBase64String(signature), HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1);
            }
        }
        catch (Exception)
        {
            return false;
        }
    }
}
