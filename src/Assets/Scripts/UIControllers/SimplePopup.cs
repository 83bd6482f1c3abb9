using UnityEngine;

namespace Assets.Scripts.UIControllers
{
    /// <summary>
    /// An information popup (e.g. new mechanics) with one button that raises SubmitListener.
    /// </summary>
    public class SimplePopup : MonoBehaviour
    {
        public delegate void SubmitAction();

        public event SubmitAction SubmitListener;

        /// <summary>
        /// GameController adds its handlers each time it shows the popup, so they last one showing.
        /// </summary>
        private void OnDisable()
        {
            SubmitListener = null;
        }

        public void SubmitButtonListener()
        {
            if (SubmitListener != null)
            {
                SubmitListener();
            }
        }
    }
}
