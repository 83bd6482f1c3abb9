using UnityEngine;

namespace Assets.Scripts.UIControllers
{
    /// <summary>
    /// Out of hints: offers a rewarded video (Watch) or closes.
    /// </summary>
    public class HintPopupController : MonoBehaviour
    {
        public delegate void WatchAction();

        public delegate void CloseAction();

        public event WatchAction WatchListener;

        public event CloseAction CloseListener;

        /// <summary>
        /// GameController adds its handlers each time it shows the popup, so they last one showing.
        /// </summary>
        private void OnDisable()
        {
            WatchListener = null;
            CloseListener = null;
        }

        public void WatchButtonListener()
        {
            if (WatchListener != null)
            {
                WatchListener();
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
