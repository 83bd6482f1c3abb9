/*
 * Runs in-app purchases through AndroidInAppPurchaseManager and turns billing callbacks into user
 * data changes, tracking calls and analytics events. Start subscribes to purchase and consume
 * events, then connects; a successful connection requests product details, and a successful
 * retrieval marks the store ready and re-applies an owned product. Hint packs are consumables: a
 * purchase only triggers Consume, and the consume callback is what credits hints, using counts
 * from HintsIdToCountDictionary, which Awake fills with defaults and UpdatePlayFabData may
 * overwrite. The source fields are set by the Buy methods before purchasing and read back when the
 * purchase callback arrives.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Utils.Store;
using UnityEngine;

namespace Assets.Scripts.Utils
{
    public class StoreController : MonoBehaviour
    {
        /// <summary>
        /// Key handed to AndroidIAPSecurity.Verify to check each purchase's JSON against its
        /// signature.
        /// </summary>
        private const string LicenseKey = "YOUR_GOOGLE_PLAY_LICENSE_KEY";

        /// <summary>
        /// Product ids; the four hint pack ids are both switch labels and dictionary keys, so they
        /// must match the keys filled in SetDefaultValues and UpdatePlayFabData.
        /// </summary>
        public const string RemoveAdsId = "com.brirelia.roofbot.removeads";
        public const string Hints0Id = "com.brirelia.roofbot.hintpack1";
        public const string Hints1Id = "com.brirelia.roofbot.hintpack2";
        public const string Hints2Id = "com.brirelia.roofbot.hintpack3";
        public const string Hints3Id = "com.brirelia.roofbot.hintpack4";
        public const string PremiumId = "com.brirelia.roofbot.premium";

        /// <summary>
        /// Set only after a successful product-details retrieval and never cleared.
        /// </summary>
        private bool _isInited;
        /// <summary>
        /// Where the pending remove-ads or premium purchase began ("intro", "popup" or "map"); the
        /// Buy methods store it and OnProductPurchased sends it with the analytics event.
        /// </summary>
        private string _removeAdsSource;
        private string _premiumSource;
        private AnalyticsController _analyticsController;
        private WizzoController _wizzoController;
        private ProcessingScreenController _processingScreenController;

        #region public API

        /// <summary>
        /// Hints credited per consumed hint pack, keyed by product id; OnProductConsumed indexes it
        /// directly, so all four ids must be present.
        /// </summary>
        public readonly Dictionary<string, int> HintsIdToCountDictionary = new Dictionary<string, int>();

        public bool IsInited
        {
            get { return _isInited; }
        }

        #endregion

        #region Monobehavior functions

        /// <summary>
        /// Fills the hint counts in Awake so they exist before Start connects and before any
        /// consume callback reads them.
        /// </summary>
        void Awake()
        {
            SetDefaultValues();
        }

        void Start()
        {
            // Kept across scene loads so the billing handlers stay subscribed after a scene
            // change.
            DontDestroyOnLoad(gameObject);
            _analyticsController = FindObjectOfType<AnalyticsController>();
            _wizzoController = FindObjectOfType<WizzoController>();
            _processingScreenController = FindObjectOfType<ProcessingScreenController>();
            // Handlers are attached before Connect is called, so the setup result and later
            // purchase events reach this object.
            AndroidInAppPurchaseManager.ActionProductPurchased += OnProductPurchased;
			AndroidInAppPurchaseManager.ActionProductConsumed += OnProductConsumed;
            AndroidInAppPurchaseManager.ActionBillingSetupFinished += OnBillingConnected;
            AndroidInAppPurchaseManager.Client.Connect ();
        }

        private void OnBillingConnected(BillingResult billingResult)
        {
            // One-shot handler: it detaches itself, so a repeated setup event is not handled
            // again.
            AndroidInAppPurchaseManager.ActionBillingSetupFinished -= OnBillingConnected;
            if(billingResult.IsSuccess)
            {
                // Product details are requested only after a successful connection; on failure the
                // store stays uninitialised.
                AndroidInAppPurchaseManager.ActionRetrieveProducsFinished += OnRetrieveProductsFinised;
                AndroidInAppPurchaseManager.Client.RetrieveProducDetails ();
            }
           
            Debug.Log("Connection Responce: " + billingResult.Response.ToString() + " " + billingResult.Message);
        }

        private void OnRetrieveProductsFinised(BillingResult billingResult)
        {
            // Detaches itself; RestorePurchases re-attaches it, so each retrieval request is
            // handled once.
            AndroidInAppPurchaseManager.ActionRetrieveProducsFinished -= OnRetrieveProductsFinised;
            if (billingResult.IsSuccess)
            {
                _isInited = true;
                
                // The else-if chain acts on at most one owned, verified product per call, checked
                // in this order: remove ads, premium, then the four hint packs.
                if (AndroidInAppPurchaseManager.Client.Inventory.IsProductPurchased(RemoveAdsId) && VerifiedAndroidPurchase(RemoveAdsId))
                {
                    FindObjectOfType<UserData>().AdsRemoved = true;
                }
                else if (AndroidInAppPurchaseManager.Client.Inventory.IsProductPurchased(PremiumId) && VerifiedAndroidPurchase(PremiumId))
                {
                    FindObjectOfType<UserData>().IsPremium = true;
                }
                else if (AndroidInAppPurchaseManager.Client.Inventory.IsProductPurchased(Hints0Id) && VerifiedAndroidPurchase(Hints0Id))
                {
                    // Consuming an owned hint pack leads to OnProductConsumed crediting its hints,
                    // the same path a fresh purchase takes.
                    AndroidInAppPurchaseManager.Client.Consume(Hints0Id);
                }
                else if (AndroidInAppPurchaseManager.Client.Inventory.IsProductPurchased(Hints1Id) && VerifiedAndroidPurchase(Hints1Id))
                {
                    AndroidInAppPurchaseManager.Client.Consume(Hints1Id);
                }
                else if (AndroidInAppPurchaseManager.Client.Inventory.IsProductPurchased(Hints2Id) && VerifiedAndroidPurchase(Hints2Id))
                {
                    AndroidInAppPurchaseManager.Client.Consume(Hints2Id);
                }
                else if (AndroidInAppPurchaseManager.Client.Inventory.IsProductPurchased(Hints3Id) && VerifiedAndroidPurchase(Hints3Id))
                {
                    AndroidInAppPurchaseManager.Client.Consume(Hints3Id);
                }
            }

            Debug.Log("Connection Response: " + billingResult.Response.ToString() + " " + billingResult.Message);
        }

        private bool VerifiedAndroidPurchase(string id)
        {
            // Looks up the stored purchase for the id and checks its signature through the
            // overload below.
            GooglePurchaseTemplate details = AndroidInAppPurchaseManager.Client.Inventory.GetPurchaseDetails(id);

            return VerifiedAndroidPurchase(details) ;
        }
        
        private bool VerifiedAndroidPurchase(GooglePurchaseTemplate template)
        {
            // True only when the purchase JSON verifies against its signature with LicenseKey.
            return AndroidIAPSecurity.Verify(template.OriginalJson, template.Signature, LicenseKey);
        }
        
        private void OnProductConsumed(BillingResult billingResult)
        {
            // Only hint pack ids are handled; any other consumed SKU matches no case and changes
            // nothing.
            switch (billingResult.Purchase.SKU)
            {
                case Hints0Id:
                case Hints1Id:
                case Hints2Id:
                case Hints3Id:
                    // The largest pack also removes ads; hints are then added from the dictionary,
                    // for example consuming Hints2Id with default counts adds 18.
                    if (billingResult.Purchase.SKU == Hints3Id)
                        FindObjectOfType<UserData>().AdsRemoved = true;
                    FindObjectOfType<UserData>().HintsAvailable += HintsIdToCountDictionary[billingResult.Purchase.SKU];
                    break;
            }
        }

        private void OnProductPurchased(BillingResult billingResult)
        {
            // Failed or unverified purchases return before any user data, tracking or analytics
            // change.
            if (!billingResult.IsSuccess || !VerifiedAndroidPurchase(billingResult.Purchase))
            {
                return;
            }
            
            Debug.Log("OnProductPurchased: " + billingResult.Purchase.OriginalJson);
            // Price details for the purchased SKU come from the inventory and feed both the
            // tracking call and the analytics event.
            GoogleProductTemplate template = AndroidInAppPurchaseManager.Client.Inventory.GetProductDetails(billingResult.Purchase.SKU);

            switch (billingResult.Purchase.SKU)
            {
                case RemoveAdsId:
                    Debug.Log(
                        "WIZZO Purchase Data - " + template.Price + " " + template.PriceCurrencyCode + " " +
                        billingResult.Purchase.OrderId + " " + Wizzo.PURCHASETYPE.REMOVE_ADS + " " + template.SKU + " " +
                        billingResult.Purchase.OriginalJson);
                    // Remove-ads is reported with its source from _removeAdsSource, set when
                    // BuyRemoveAdsProduct started the purchase.
                    _wizzoController.TrackPurchase(template.Price, template.PriceCurrencyCode, billingResult.Purchase.OrderId, Wizzo.PURCHASETYPE.REMOVE_ADS, template.SKU, billingResult.Purchase.OriginalJson);
                    FindObjectOfType<UserData>().AdsRemoved = true;
                    SendPurchaseEvent(template.PriceCurrencyCode, (int)template.PriceAmountMicros,
                        "general", ShortId(template.SKU), _removeAdsSource, billingResult.Purchase.OriginalJson, billingResult.Purchase.Signature);
                    break;
                case PremiumId:
                    Debug.Log(
                        "WIZZO Purchase Data - " + template.Price + " " + template.PriceCurrencyCode + " " +
                        billingResult.Purchase.OrderId + " " + Wizzo.PURCHASETYPE.EXTRA_CONTENT + " " + template.SKU + " " +
                        billingResult.Purchase.OriginalJson);

                    _wizzoController.TrackPurchase(template.Price, template.PriceCurrencyCode, billingResult.Purchase.OrderId, Wizzo.PURCHASETYPE.EXTRA_CONTENT, template.SKU, billingResult.Purchase.OriginalJson);
                    // Premium unlocks content and also grants 25 hints directly, without a consume
                    // step.
                    FindObjectOfType<UserData>().IsPremium = true;
                    FindObjectOfType<UserData>().HintsAvailable += 25;
                    SendPurchaseEvent(template.PriceCurrencyCode, (int)template.PriceAmountMicros,
                        "general", ShortId(template.SKU), _premiumSource, billingResult.Purchase.OriginalJson, billingResult.Purchase.Signature);
                    break;
                case Hints0Id:
                case Hints1Id:
                case Hints2Id:
                case Hints3Id:
                    Debug.Log(
                        "WIZZO Purchase Data - " + template.Price + " " + template.PriceCurrencyCode + " " +
                        billingResult.Purchase.OrderId + " " + Wizzo.PURCHASETYPE.ITEM_BUNDLES + " " + template.SKU + " " +
                        billingResult.Purchase.OriginalJson);

                    _wizzoController.TrackPurchase(template.Price, template.PriceCurrencyCode, billingResult.Purchase.OrderId, Wizzo.PURCHASETYPE.ITEM_BUNDLES, template.SKU, billingResult.Purchase.OriginalJson);
                    // Hints are not credited here; Consume triggers OnProductConsumed, which adds
                    // them, and the analytics cart type is always "buyHintPopup".
                    AndroidInAppPurchaseManager.Client.Consume(template.SKU);
                    SendPurchaseEvent(template.PriceCurrencyCode, (int)template.PriceAmountMicros,
                        "hint", ShortId(template.SKU), "buyHintPopup", billingResult.Purchase.OriginalJson, billingResult.Purchase.Signature);
                    break;
            }
        }

        private string ShortId(string id)
        {
            // Returns the text after the last dot, e.g. "a.b.c" gives "c"; with no dot LastIndexOf
            // gives -1, so the whole id is returned.
            return id.Substring(id.LastIndexOf(".", StringComparison.Ordinal) + 1);
        }

        private void SendPurchaseEvent(string currency, int amount, string itemType, string itemId, string cartType, string receipt, string signature)
        {
            // Converts micros to hundredths of the currency unit by integer division: 1990000
            // micros becomes 199, and any remainder below 10000 is dropped.
            _analyticsController.PurchaseSuccessEvent(currency, amount/10000, itemType, itemId, cartType, receipt, signature);
        }

        #endregion
        
        #region Public functions

// Use this for test only
        public void BuyTestProduct()
        {
            AndroidInAppPurchaseManager.Client.Purchase("android.test.purchased");
        }

        public void BuyRemoveAdsProduct(bool isIntro)
        {
            // The source is recorded before buying so OnProductPurchased can report where the
            // purchase started.
            _removeAdsSource = isIntro ? "intro" : "popup";
            InternalBuyProduct(RemoveAdsId);
        }

        public void BuyPremium(bool isIntro)
        {
            // Same pattern as remove-ads, but the non-intro source is "map".
            _premiumSource = isIntro ? "intro" : "map";
            InternalBuyProduct(PremiumId);
        }

        private void InternalBuyProduct(string id)
        {
            AndroidInAppPurchaseManager.Client.Purchase(id);
        }

		/// <summary>
		/// Re-runs product retrieval; OnRetrieveProductsFinised then re-applies the first owned,
		/// verified product it finds.
		/// </summary>
		public void RestorePurchases() {
            AndroidInAppPurchaseManager.ActionRetrieveProducsFinished += OnRetrieveProductsFinised;
            AndroidInAppPurchaseManager.Client.RetrieveProducDetails ();
		}
        
        public void BuyHintsProduct(int id)
        {
            string hintsId = string.Empty;
            // Ids 0 to 3 select the four hint packs in order.
            switch (id)
            {
                case 0:
                    hintsId = Hints0Id;
                    break;
                case 1:
                    hintsId = Hints1Id;
                    break;
                case 2:
                    hintsId = Hints2Id;
                    break;
                case 3:
                    hintsId = Hints3Id;
                    break;
            }
            InternalBuyProduct(hintsId);
        }

        public string GetProductCurrencyCode(string productIdentifier)
        {
            // Reads the currency code from the client's inventory details for the given product.
            GoogleProductTemplate template = AndroidInAppPurchaseManager.Client.Inventory.GetProductDetails(productIdentifier);
            return template.PriceCurrencyCode;
        }
        
        public float GetProductPrice(string productIdentifier)
        {
            // Reads the price from the same inventory details used for the currency code.
            GoogleProductTemplate template = AndroidInAppPurchaseManager.Client.Inventory.GetProductDetails(productIdentifier);
            return template.Price;
        }

        public void UpdatePlayFabData(Dictionary<string, string> data)
        {
            try
            {
                // Each count is read and parsed from data; a missing key or a non-numeric value
                // throws.
                HintsIdToCountDictionary[Hints0Id] = Convert.ToInt32(data[PlayFabController.AmountInHint1Key]);
                HintsIdToCountDictionary[Hints1Id] = Convert.ToInt32(data[PlayFabController.AmountInHint2Key]);
                HintsIdToCountDictionary[Hints2Id] = Convert.ToInt32(data[PlayFabController.AmountInHint3Key]);
                HintsIdToCountDictionary[Hints3Id] = Convert.ToInt32(data[PlayFabController.AmountInHint4Key]);
            }
            catch (Exception)
            {
                // Any failure resets all four counts, so values already assigned earlier in this
                // call are replaced by defaults rather than left mixed.
                SetDefaultValues();
            }
        }

        /// <summary>
        /// Default hint counts for packs 0 to 3; also used whenever UpdatePlayFabData fails.
        /// </summary>
        private void SetDefaultValues()
        {
            HintsIdToCountDictionary[Hints0Id] = 2;
            HintsIdToCountDictionary[Hints1Id] = 8;
            HintsIdToCountDictionary[Hints2Id] = 18;
            HintsIdToCountDictionary[Hints3Id] = 120;
        }

        #endregion

    }
}
