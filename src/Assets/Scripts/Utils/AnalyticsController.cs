using GameAnalyticsSDK;
using UnityEngine;

namespace Assets.Scripts.Utils
{
    /// <summary>
    /// Sends GameAnalytics progression, design and business events. It survives scene loads, so one
    /// instance serves the whole run.
    /// </summary>
    public class AnalyticsController : MonoBehaviour
    {
        private const string PackName = "Pack";

        private const string Level = "Level";

        private StoreController _storeController;

        public AnalyticsController()
        {
        }

        private void Awake()
        {
            Object.DontDestroyOnLoad(this.gameObject);
            this._storeController = Object.FindObjectOfType<StoreController>();
        }

        private void Start()
        {
        }

        public void SendLevelStartEvent(int levelId, bool isChristmas)
        {
            // The progression ID puts the level and pack flag together with no separator. For
            // example, level 12 becomes "Level12pack0", or "Level12pack1" for Christmas.
            GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(GAProgressionStatus.Start, string.Concat(new object[] { "Level", levelId, "pack", (!isChristmas) ? 0 : 1 }));
        }

        public void SendLevelWinEvent(int levelId, bool isChristmas)
        {
            GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(GAProgressionStatus.Complete, string.Concat(new object[] { "Level", levelId, "pack", (!isChristmas) ? 0 : 1 }));
        }

        public void SendLevelLoseEvent(int levelId, bool isChristmas)
        {
            GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(GAProgressionStatus.Fail, string.Concat(new object[] { "Level", levelId, "pack", (!isChristmas) ? 0 : 1 }));
        }

        public void SendShareEvent(int levelId, bool isChristmas)
        {
            // For example, level 12 in the Christmas pack gives "share:12pack1".
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent(string.Concat(new object[] { "share:", levelId, "pack", (!isChristmas) ? 0 : 1 }));
        }

        /// <summary>
        /// skipped decides the suffix. For example, level 5 gives "rate:level5:submit" or
        /// "rate:level5:cancel".
        /// </summary>
        public void SendRateEvent(int levelId, bool skipped)
        {
            if (!skipped)
            {
                GameAnalyticsSDK.GameAnalytics.NewDesignEvent("rate:level" + levelId + ":submit");
            }
            else
            {
                GameAnalyticsSDK.GameAnalytics.NewDesignEvent("rate:level" + levelId + ":cancel");
            }
        }

        public void SendHintNormalUsedEvent(int levelId, bool isChristmas)
        {
            // For example, level 3 in the normal pack gives "hintUsed:normal:level3pack0".
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent(string.Concat(new object[] { "hintUsed:normal:level", levelId, "pack", (!isChristmas) ? 0 : 1 }));
        }

        public void SendHintVideoUsedEvent(int levelId, bool isChristmas)
        {
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent(string.Concat(new object[] { "hintUsed:video:level", levelId, "pack", (!isChristmas) ? 0 : 1 }));
        }

        public void SendHintPackClickedEvent(int packId)
        {
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("hintPopup:pack" + packId);
        }

        public void SendHintClosedEvent()
        {
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("hintPopup:closed");
        }

        public void SendCrossPromoClickedEvent()
        {
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("crossPromo:clicked");
        }

        public void SendHintOpenedEvent()
        {
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("hintPopup:opened");
        }

        public void SendNotifyEvent(bool notify)
        {
            // true gives "hintVideoNotify:notify"; false gives "hintVideoNotify:closed".
            string text = (!notify) ? "closed" : "notify";
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("hintVideoNotify:" + text);
        }

        public void PurchaseSuccessEvent(string currency, int amount, string itemType, string itemId, string cartType, string receipt, string signature)
        {
            // All values are passed to the Google Play business event unchanged.
            GameAnalyticsSDK.GameAnalytics.NewBusinessEventGooglePlay(currency, amount, itemType, itemId, cartType, receipt, signature);
        }

        private void PurchaseDeferredEvent(string item)
        {
        }

        private void PurchaseCanceledEvent(string item)
        {
        }

        public void SendLocalNotificationIdLoadedEvent(string notification)
        {
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("notification:local:" + notification);
        }
    }
}
