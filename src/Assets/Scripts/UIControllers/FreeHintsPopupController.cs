using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UIControllers
{
    /// <summary>
    /// Grants free hints: shows their amount, raises UseListener, then flies its bulb to the hint
    /// button.
    /// </summary>
    public class FreeHintsPopupController : MonoBehaviour
    {
        public delegate void UseAction();

        public event UseAction UseListener;

        public Text AmountText;

        public Image BulbImage;

        /// <summary>
        /// GameController adds its handlers each time it shows the popup, so they last one showing.
        /// </summary>
        private void OnDisable()
        {
            UseListener = null;
        }

        public void SetHintsAmount(int amount)
        {
            AmountText.text = amount.ToString();
        }

        public void UseButtonListener()
        {
            if (UseListener != null)
            {
                UseListener();
            }
        }

        /// <summary>
        /// The bulb leaves the popup for parent (so it stays visible once the popup closes) and
        /// moves to targetAnchoredPosition, then callback runs.
        /// </summary>
        public void TweenBulb(System.Action callback, Vector2 targetAnchoredPosition, Transform parent)
        {
            RectTransform bulb = BulbImage.GetComponent<RectTransform>();
            bulb.SetParent(parent, true);
            BulbImage.gameObject.SetActive(true);
            bulb.DOAnchorPos(targetAnchoredPosition, 0.8f).SetEase(Ease.InOutQuad).OnComplete(() => { callback(); });
        }
    }
}
