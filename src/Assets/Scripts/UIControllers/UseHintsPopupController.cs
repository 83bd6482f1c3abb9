using UnityEngine;

namespace Assets.Scripts.UIControllers
{
    /// <summary>
    /// The stuck popup: suggests using a hint (Use) or closes.
    /// </summary>
    public class UseHintsPopupController : MonoBehaviour
    {
        public delegate void UseAction();

        public delegate void CloseAction();

        public event UseAction UseListener;

        public event CloseAction CloseListener;

        /// <summary>
        /// GameController adds its handlers each time it shows the popup, so they last one showing.
        /// </summary>
        private void OnDisable()
        {
            UseListener = null;
            CloseListener = null;
        }

        public void UseButtonListener()
        {
            if (UseListener != null)
            {
                UseListener();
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
