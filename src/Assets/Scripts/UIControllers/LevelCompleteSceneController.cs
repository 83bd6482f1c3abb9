using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UIControllers
{
    /// <summary>
    /// The level-complete card: shows the level's screenshot on the PalaroidController card, spins
    /// it in, and its Share and Next buttons raise ShareListener and NextListener.
    /// </summary>
    public class LevelCompleteSceneController : MonoBehaviour
    {
        public delegate void NextAction();

        public delegate void ShareAction();

        public event NextAction NextListener;

        public event ShareAction ShareListener;

        public PalaroidController Palaroid;

        public RawImage Screenshot;

        /// <summary>
        /// GameController adds its handlers each time it shows the popup, so they last one showing.
        /// </summary>
        private void OnDisable()
        {
            NextListener = null;
            ShareListener = null;
        }

        public void SetTexture(Texture2D texture)
        {
            Screenshot.texture = texture;
        }

        public void Spin()
        {
            Palaroid.Reset();
            Palaroid.Spin();
        }

        public void NextButtonListener()
        {
            if (NextListener != null)
            {
                NextListener();
            }
        }

        public void ShareButtonListener()
        {
            if (ShareListener != null)
            {
                ShareListener();
            }
        }
    }
}
