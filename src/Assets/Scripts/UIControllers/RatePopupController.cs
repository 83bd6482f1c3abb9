using UnityEngine;

namespace Assets.Scripts.UIControllers
{
    /// <summary>
    /// Asks for a rating now (Rate) or later (Later).
    /// </summary>
    public class RatePopupController : MonoBehaviour
    {
        public delegate void RateAction();

        public delegate void LaterAction();

        public event RateAction RateListener;

        public event LaterAction LaterListener;

        /// <summary>
        /// GameController adds its handlers each time it shows the popup, so they last one showing.
        /// </summary>
        private void OnDisable()
        {
            RateListener = null;
            LaterListener = null;
        }

        public void RateButtonListener()
        {
            if (RateListener != null)
            {
                RateListener();
            }
        }

        public void LaterButtonListener()
        {
            if (LaterListener != null)
            {
                LaterListener();
            }
        }
    }
}
