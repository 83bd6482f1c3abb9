using UnityEngine;

namespace Assets.Scripts.UIControllers
{
    /// <summary>
    /// Offers the remove-ads purchase (RemoveAds) or closes.
    /// </summary>
    public class RemoveAdsPopupController : MonoBehaviour
    {
        public delegate void RemoveAdsAction();

        public delegate void CloseAction();

        public event RemoveAdsAction RemoveAdsListener;

        public event CloseAction CloseListener;

        /// <summary>
        /// GameController adds its handlers each time it shows the popup, so they last one showing.
        /// </summary>
        private void OnDisable()
        {
            RemoveAdsListener = null;
            CloseListener = null;
        }

        public void RemoveAdsButtonListener()
        {
            if (RemoveAdsListener != null)
            {
                RemoveAdsListener();
            }
        }

        public void CloseButtonListener()
        {
            if (CloseListener != null)
            {
                CloseListener();
            }
        }
    }
}
