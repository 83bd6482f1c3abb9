using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Utils
{
    /// <summary>
    /// Kept canvas object that stacks the popups, covers the screen with the loading screen and
    /// holds the Christmas, premium and cross-promo popups of its own.
    /// </summary>
    public class PopupManager : MonoBehaviour
    {
        public delegate void ChristmasPackAction();

        public delegate void ChristmasCloseAction();

        public delegate void BuyPremiumAction();

        public delegate void CrossPromoAction();

        public event ChristmasPackAction ChristmasPackListener;

        public event ChristmasCloseAction ChristmasCloseListener;

        public event BuyPremiumAction BuyPremiumListener;

        public event CrossPromoAction CrossPromoListener;

        public GameObject LoadingScreen;

        public Text LoadingTitle;

        public GameObject ChristmasPopup;

        public GameObject PremiumPopup;

        public GameObject CrossPromoPopup;

        private readonly List<GameObject> _popups = new List<GameObject>();

        private string _loadingTitle;

        private UserData _userData;

        private void Awake()
        {
            DontDestroyOnLoad(gameObject);
            _userData = FindObjectOfType<UserData>();
        }

        public void ShowPopup(GameObject popup)
        {
            _popups.Remove(popup);
            _popups.Add(popup);
            popup.SetActive(true);
        }

        public void RemoveCurrentPopup()
        {
            if (IsPopupShown())
            {
                HidePopup(_popups[_popups.Count - 1]);
            }
        }

        public bool IsPopupShown()
        {
            return _popups.Count > 0;
        }

        /// <summary>
        /// Covers the screen with the title after delay seconds; a later call or StopLoadingScene
        /// replaces or cancels a pending one.
        /// </summary>
        public void ShowLoadingScene(string title, float delay)
        {
            _loadingTitle = title;
            CancelInvoke("CoverScreen");
            if (delay <= 0)
            {
                CoverScreen();
            }
            else
            {
                Invoke("CoverScreen", delay);
            }
        }

        public void StopLoadingScene()
        {
            CancelInvoke("CoverScreen");
            LoadingScreen.SetActive(false);
        }

        private void CoverScreen()
        {
            LoadingTitle.text = _loadingTitle;
            LoadingScreen.SetActive(true);
        }

        public void ShowChristmasPopup()
        {
            ShowPopup(ChristmasPopup);
        }

        public void ShowPremiumPopup()
        {
            ShowPopup(PremiumPopup);
        }

        public void ShowCrossPromo()
        {
            ShowPopup(CrossPromoPopup);
        }

        public void AcceptChristmasPackButtonListener()
        {
            ChristmasPackAction listener = ChristmasPackListener;
            HidePopup(ChristmasPopup);
            if (listener != null)
            {
                listener();
            }
        }

        public void CloseChristmasPopupButtonListener()
        {
            ChristmasCloseAction listener = ChristmasCloseListener;
            HidePopup(ChristmasPopup);
            if (listener != null)
            {
                listener();
            }
        }

        public void BuyPremiumButtonListener()
        {
            if (BuyPremiumListener != null)
            {
                BuyPremiumListener();
            }
        }

        public void ClosePremiumPopupButtonListener()
        {
            HidePopup(PremiumPopup);
        }

        public void TakePromoButtonListener()
        {
            _userData.IsPromoClicked = true;
            HidePopup(CrossPromoPopup);
            if (CrossPromoListener != null)
            {
                CrossPromoListener();
            }
        }

        public void ClosePromoButtonListener()
        {
            HidePopup(CrossPromoPopup);
        }

        private void HidePopup(GameObject popup)
        {
            _popups.Remove(popup);
            popup.SetActive(false);
            // Their callers add a handler each time they show these two, so it lasts one showing.
            if (popup == ChristmasPopup)
            {
                ChristmasPackListener = null;
                ChristmasCloseListener = null;
                // The intro puts the loading screen behind it, so closing it (button or back)
                // lifts both; accepting covers the screen again as needed.
                StopLoadingScene();
            }
            else if (popup == PremiumPopup)
            {
                BuyPremiumListener = null;
            }
        }
    }
}
