// Stand-in for Stan's Assets' Google Play billing (AndroidInAppPurchaseManager, its client and
// inventory, BillingResult, GooglePurchaseTemplate, GoogleProductTemplate, AndroidIAPSecurity),
// written from its callers. It answers unpaid: no purchase goes through. Product details come
// from products.json in the data folder: {sku: {"Price", "PriceCurrencyCode", "PriceAmountMicros"}}.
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

    public BillingResult(int response, string message, string sku, GooglePurchaseTemplate purchase = null)
    {
        Response = response;
        Message = message;
        Purchase = purchase ?? new GooglePurchaseTemplate { SKU = sku };
    }

    public int Response;
    public string Message;
    public GooglePurchaseTemplate Purchase;

    public bool IsSuccess
    {
        get { return Response == OK; }
    }
}

public class AndroidInventory
{
    internal readonly Dictionary<string, GooglePurchaseTemplate> Purchases = new Dictionary<string, GooglePurchaseTemplate>();
    internal Dictionary<string, GoogleProductTemplate> Products = new Dictionary<string, GoogleProductTemplate>();

    // For tests only (nothing in the game calls it): records a purchase as owned in this run.
    public void AddPurchase(GooglePurchaseTemplate purchase)
    {
        Purchases[purchase.SKU] = purchase;
    }

    public bool IsProductPurchased(string sku)
    {
        return Purchases.ContainsKey(sku);
    }

    // Null when the product is not owned.
    public GooglePurchaseTemplate GetPurchaseDetails(string sku)
    {
        GooglePurchaseTemplate purchase;
        return Purchases.TryGetValue(sku, out purchase) ? purchase : null;
    }

    // A product without details answers a template with empty values.
    public GoogleProductTemplate GetProductDetails(string sku)
    {
        GoogleProductTemplate product;
        return Products.TryGetValue(sku, out product) ? product : new GoogleProductTemplate { SKU = sku, PriceCurrencyCode = string.Empty };
    }
}

public class AndroidInAppBillingClient
{
    public AndroidInventory Inventory { get; } = new AndroidInventory();

    public void Connect()
    {
        AndroidInAppPurchaseManager.ActionBillingSetupFinished?.Invoke(new BillingResult(BillingResult.OK, "Setup successful", null));
    }

    public void RetrieveProducDetails()
    {
        Inventory.Products = ServiceDataFile.Read<Dictionary<string, GoogleProductTemplate>>("products.json");
        foreach (KeyValuePair<string, GoogleProductTemplate> pair in Inventory.Products)
        {
            pair.Value.SKU = pair.Key;
        }
        AndroidInAppPurchaseManager.ActionRetrieveProducsFinished?.Invoke(new BillingResult(BillingResult.OK, "Products retrieved", null));
    }

    public void Purchase(string sku)
    {
        Debug.Log("Billing: purchase of " + sku + " not made (the stand-in answers unpaid)");
        AndroidInAppPurchaseManager.ActionProductPurchased?.Invoke(new BillingResult(BillingResult.UserCancelled, "User cancelled", sku));
    }

    public void Consume(string sku)
    {
        GooglePurchaseTemplate purchase = Inventory.GetPurchaseDetails(sku);
        bool owned = Inventory.Purchases.Remove(sku);
        Debug.Log("Billing: consume " + sku + (owned ? "" : " (not owned)"));
        // A failure names no product, as the service's does.
        AndroidInAppPurchaseManager.ActionProductConsumed?.Invoke(new BillingResult(owned ? BillingResult.OK : BillingResult.ItemNotOwned, owned ? "Consumed" : "Item not owned", null, purchase));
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

    // One client (and inventory) per run.
    public static AndroidInAppBillingClient Client
    {
        get { return _client ?? (_client = new AndroidInAppBillingClient()); }
    }
}

public static class AndroidIAPSecurity
{
    // True when the base64 signature is an RSA PKCS#1 v1.5 SHA-1 signature of the UTF-8 json under
    // the base64 X.509 public key. Anything unreadable (such as a placeholder key) is false.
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
