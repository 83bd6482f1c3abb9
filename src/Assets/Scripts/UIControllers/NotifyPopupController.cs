using UnityEngine;

namespace Assets.Scripts.UIControllers
{
    /// <summary>
    /// Offers the free-hint reminder notification (Notify) or closes.
    /// </summary>
    public class NotifyPopupController : MonoBehaviour
    {
        public delegate void NotifyAction();

        public delegate void CloseAction();

        public event NotifyAction NotifyListener;

        public event CloseAction CloseListener;

        /// <summary>
        /// GameController adds its handlers each time it shows the popup, so they last one showing.
        /// </summary>
        private void OnDisable()
        {
            NotifyListener = null;
            CloseListener = null;
        }

        public void NotifyButtonListener()
        {
            if (NotifyListener != null)
            {
                NotifyListener();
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
