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
