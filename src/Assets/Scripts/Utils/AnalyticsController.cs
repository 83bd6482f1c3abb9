/*
 * Sends game events to GameAnalytics. Level start, win and loss go out as progression events.
 * Share, rating, hint, cross-promo, notification and purchase actions go out as design or business
 * events, with colon-separated names that carry the level and pack where given. The object
 * survives scene loads, so callers in later scenes can still find it with FindObjectOfType.
 */
using GameAnalyticsSDK;
using UnityEngine;

namespace Assets.Scripts.Utils
{
    public class AnalyticsController : MonoBehaviour
    {
        private const string PackName = "Pack";

        private const string Level = "Level";

        private StoreController _storeController;

        private void Awake()
        {
            // Kept across scene loads so scripts in later scenes still find this single instance.
            Object.DontDestroyOnLoad(this.gameObject);
            this._storeController = Object.FindObjectOfType<StoreController>();
        }

        private void Start()
        {
        }

        public void SendLevelStartEvent(int levelId, bool isChristmas)
        {
            // The progression name joins Level, the id, pack and then 1 for Christmas or 0
            // otherwise; level 12 in the Christmas pack gives Level12pack1.
            GameAnalytics.NewProgressionEvent(GAProgressionStatus.Start, Level + levelId + "pack" + (isChristmas ? 1 : 0));
        }

        public void SendLevelWinEvent(int levelId, bool isChristmas)
        {
            GameAnalytics.NewProgressionEvent(GAProgressionStatus.Complete, Level + levelId + "pack" + (isChristmas ? 1 : 0));
        }

        public void SendLevelLoseEvent(int levelId, bool isChristmas)
        {
            GameAnalytics.NewProgressionEvent(GAProgressionStatus.Fail, Level + levelId + "pack" + (isChristmas ? 1 : 0));
        }

        public void SendShareEvent(int levelId, bool isChristmas)
        {
            // Uses the same level and pack suffix as the progression events under a share: prefix,
            // for example share:12pack0.
            GameAnalytics.NewDesignEvent("share:" + levelId + "pack" + (isChristmas ? 1 : 0));
        }

        /// <summary>
        /// skipped picks the last part: level 5 gives rate:level5:submit, or rate:level5:cancel
        /// when skipped.
        /// </summary>
        public void SendRateEvent(int levelId, bool skipped)
        {
            if (!skipped)
            {
                GameAnalytics.NewDesignEvent("rate:level" + levelId + ":submit");
            }
            else
            {
                GameAnalytics.NewDesignEvent("rate:level" + levelId + ":cancel");
            }
        }

        public void SendHintNormalUsedEvent(int levelId, bool isChristmas)
        {
            GameAnalytics.NewDesignEvent("hintUsed:normal:level" + levelId + "pack" + (isChristmas ? 1 : 0));
        }

        public void SendHintVideoUsedEvent(int levelId, bool isChristmas)
        {
            GameAnalytics.NewDesignEvent("hintUsed:video:level" + levelId + "pack" + (isChristmas ? 1 : 0));
        }

        public void SendHintPackClickedEvent(int packId)
        {
            GameAnalytics.NewDesignEvent("hintPopup:pack" + packId);
        }

        public void SendHintClosedEvent()
        {
            GameAnalytics.NewDesignEvent("hintPopup:closed");
        }

        public void SendCrossPromoClickedEvent()
        {
            GameAnalytics.NewDesignEvent("crossPromo:clicked");
        }

        public void SendHintOpenedEvent()
        {
            GameAnalytics.NewDesignEvent("hintPopup:opened");
        }

        public void SendNotifyEvent(bool notify)
        {
            // true gives hintVideoNotify:notify, false gives hintVideoNotify:closed.
            string text = notify ? "notify" : "closed";
            GameAnalytics.NewDesignEvent("hintVideoNotify:" + text);
        }

        public void PurchaseSuccessEvent(string currency, int amount, string itemType, string itemId, string cartType, string receipt, string signature)
        {
            // Passes the purchase data unchanged to GameAnalytics' Google Play business event.
            GameAnalytics.NewBusinessEventGooglePlay(currency, amount, itemType, itemId, cartType, receipt, signature);
        }

        private void PurchaseDeferredEvent(string item)
        {
        }

        private void PurchaseCanceledEvent(string item)
        {
        }

        public void SendLocalNotificationIdLoadedEvent(string notification)
        {
            // The notification string is appended as the last part of the design event name.
            GameAnalytics.NewDesignEvent("notification:local:" + notification);
        }
    }
}
