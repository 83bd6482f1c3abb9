using UnityEngine;

namespace Assets.Scripts.Utils
{
    /// <summary>
    /// Kept object that hands the game's actions and purchases on to the Wizzo SDK.
    /// </summary>
    public class WizzoController : MonoBehaviour
    {
        private void Awake()
        {
            DontDestroyOnLoad(gameObject);
        }

        public void TrackAction(Wizzo.ACTION action)
        {
            Wizzo.TrackAction(action);
        }

        public void TrackPurchase(float price, string currency, string orderId, Wizzo.PURCHASETYPE type, string sku, string receipt)
        {
            Wizzo.TrackPurchase(price, currency, orderId, type, sku, receipt);
        }
    }
}
