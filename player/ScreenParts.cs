// Builds the game's screen objects (popups, loading screen, level-complete card, tutorial, intro
// player and the kept service objects) as the scenes hold them: every field set, buttons wired as
// persistent listeners, blank art.
using System;
using Assets.Scripts.UIControllers;
using Assets.Scripts.Utils;
using Assets.Scripts.Utils.Store;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace GamePlayer
{
    public static class ScreenParts
    {
        private static GameObject MakeUi(string name, Transform parent)
        {
            GameObject gameObject = new GameObject(name);
            gameObject.AddComponent<RectTransform>();
            if (parent != null)
            {
                gameObject.transform.SetParent(parent, false);
            }
            return gameObject;
        }

        private static Text MakeText(string name, Transform parent)
        {
            return MakeUi(name, parent).AddComponent<Text>();
        }

        internal static Button MakeButton(string name, Transform parent, UnityAction action)
        {
            GameObject gameObject = MakeUi(name, parent);
            gameObject.AddComponent<Image>().sprite = new Sprite();
            Button button = gameObject.AddComponent<Button>();
            button.onClick.AddPersistentListener(action);
            return button;
        }

        /// <summary>
        /// A full-screen image (stretched over its parent) that takes the taps on what it covers.
        /// </summary>
        internal static GameObject MakePopup(string name, Transform parent)
        {
            GameObject popup = MakeUi(name, parent);
            popup.AddComponent<Image>().sprite = new Sprite();
            RectTransform rect = popup.GetComponent<RectTransform>();
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            return popup;
        }

        /// <summary>
        /// Kept canvas "PopupManager" with the inactive "LoadingScreen" ("LoadingTitle" text) and
        /// popups "ChristmasPopup" (ChristmasAcceptButton, ChristmasCloseButton), "PremiumPopup"
        /// (PremiumBuyButton, PremiumCloseButton), "CrossPromoPopup" (PromoTakeButton,
        /// PromoCloseButton). Its canvas draws above the scenes' canvases.
        /// </summary>
        public static PopupManager BuildPopupManager()
        {
            GameObject root = MakeUi("PopupManager", null);
            root.AddComponent<Canvas>().sortingOrder = 1;
            PopupManager manager = root.AddComponent<PopupManager>();

            manager.LoadingScreen = MakePopup("LoadingScreen", root.transform);
            manager.LoadingTitle = MakeText("LoadingTitle", manager.LoadingScreen.transform);

            manager.ChristmasPopup = MakePopup("ChristmasPopup", root.transform);
            MakeButton("ChristmasAcceptButton", manager.ChristmasPopup.transform, manager.AcceptChristmasPackButtonListener);
            MakeButton("ChristmasCloseButton", manager.ChristmasPopup.transform, manager.CloseChristmasPopupButtonListener);

            manager.PremiumPopup = MakePopup("PremiumPopup", root.transform);
            MakeButton("PremiumBuyButton", manager.PremiumPopup.transform, manager.BuyPremiumButtonListener);
            MakeButton("PremiumCloseButton", manager.PremiumPopup.transform, manager.ClosePremiumPopupButtonListener);

            manager.CrossPromoPopup = MakePopup("CrossPromoPopup", root.transform);
            MakeButton("PromoTakeButton", manager.CrossPromoPopup.transform, manager.TakePromoButtonListener);
            MakeButton("PromoCloseButton", manager.CrossPromoPopup.transform, manager.ClosePromoButtonListener);

            manager.LoadingScreen.SetActive(false);
            manager.ChristmasPopup.SetActive(false);
            manager.PremiumPopup.SetActive(false);
            manager.CrossPromoPopup.SetActive(false);
            return manager;
        }

        /// <summary>
        /// Kept "MenuMusic" with a looping AudioSource holding the menu track.
        /// </summary>
        public static AudioSourceController BuildAudioSourceController()
        {
            GameObject gameObject = new GameObject("MenuMusic");
            AudioSource source = gameObject.AddComponent<AudioSource>();
            source.clip = new AudioClip("menu");
            source.loop = true;
            return gameObject.AddComponent<AudioSourceController>();
        }

        public static WizzoController BuildWizzoController()
        {
            return new GameObject("WizzoController").AddComponent<WizzoController>();
        }

        /// <summary>
        /// Active, so that StoreController's FindObjectOfType finds it.
        /// </summary>
        public static ProcessingScreenController BuildProcessingScreen()
        {
            return MakeUi("ProcessingScreen", null).AddComponent<ProcessingScreenController>();
        }

        /// <summary>
        /// Inactive "SettingsPopup": SettingsMusicToggle, SettingsSoundToggle, SettingsLanguageText,
        /// SettingsLanguageButton (next language), SettingsApplyButton, SettingsCloseButton.
        /// </summary>
        public static SettingsPopupController BuildSettingsPopup()
        {
            GameObject popup = MakePopup("SettingsPopup", null);
            SettingsPopupController settings = popup.AddComponent<SettingsPopupController>();
            settings.MusicToggle = MakeUi("SettingsMusicToggle", popup.transform).AddComponent<Toggle>();
            settings.SoundToggle = MakeUi("SettingsSoundToggle", popup.transform).AddComponent<Toggle>();
            settings.LanguageText = MakeText("SettingsLanguageText", popup.transform);
            MakeButton("SettingsLanguageButton", popup.transform, settings.NextLanguageButtonListener);
            MakeButton("SettingsApplyButton", popup.transform, settings.ApplyButtonListener);
            MakeButton("SettingsCloseButton", popup.transform, settings.CloseButtonListener);
            popup.SetActive(false);
            return settings;
        }

        /// <summary>
        /// "IntroPlayer", lying on its back until GetUp.
        /// </summary>
        public static IntroPlayerController BuildIntroPlayer()
        {
            GameObject player = new GameObject("IntroPlayer");
            player.transform.localRotation = Quaternion.Euler(-90f, 0f, 0f);
            return player.AddComponent<IntroPlayerController>();
        }

        /// <summary>
        /// "Tutorial" with its hidden "TutorialPrompt" text.
        /// </summary>
        public static TutorialController BuildTutorial()
        {
            GameObject tutorial = MakeUi("Tutorial", null);
            TutorialController controller = tutorial.AddComponent<TutorialController>();
            controller.PromptText = MakeText("TutorialPrompt", tutorial.transform);
            controller.PromptText.gameObject.SetActive(false);
            return controller;
        }

        /// <summary>
        /// Inactive "LevelCompleteScene" holding the "Palaroid" card with its "Screenshot",
        /// "ShareButton" and "NextButton"; its canvas draws above PopupManager's loading screen.
        /// </summary>
        public static LevelCompleteSceneController BuildLevelCompleteScene()
        {
            GameObject scene = MakePopup("LevelCompleteScene", null);
            scene.AddComponent<Canvas>().sortingOrder = 2;
            LevelCompleteSceneController controller = scene.AddComponent<LevelCompleteSceneController>();
            GameObject card = MakeUi("Palaroid", scene.transform);
            controller.Palaroid = card.AddComponent<PalaroidController>();
            controller.Screenshot = MakeUi("Screenshot", card.transform).AddComponent<RawImage>();
            controller.Palaroid.ShareButton = MakeButton("ShareButton", card.transform, controller.ShareButtonListener);
            controller.Palaroid.NextButton = MakeButton("NextButton", card.transform, controller.NextButtonListener);
            scene.SetActive(false);
            return controller;
        }

        /// <summary>
        /// An inactive popup named name whose buttons call the controller's methods.
        /// </summary>
        private static T BuildPopup<T>(string name, params (string Button, Func<T, UnityAction> Action)[] buttons) where T : MonoBehaviour
        {
            GameObject popup = MakePopup(name, null);
            T controller = popup.AddComponent<T>();
            foreach ((string Button, Func<T, UnityAction> Action) button in buttons)
            {
                MakeButton(button.Button, popup.transform, button.Action(controller));
            }
            popup.SetActive(false);
            return controller;
        }

        public static HintPopupController BuildHintPopup()
        {
            return BuildPopup<HintPopupController>("HintPopup",
                ("HintWatchButton", c => c.WatchButtonListener), ("HintCloseButton", c => c.CloseButtonListener));
        }

        public static NotifyPopupController BuildNotifyPopup()
        {
            return BuildPopup<NotifyPopupController>("NotifyPopup",
                ("NotifyButton", c => c.NotifyButtonListener), ("NotifyCloseButton", c => c.CloseButtonListener));
        }

        public static UseHintsPopupController BuildUseHintsPopup()
        {
            return BuildPopup<UseHintsPopupController>("StuckPopup",
                ("UseHintsButton", c => c.UseButtonListener), ("StuckCloseButton", c => c.CloseButtonListener));
        }

        public static RemoveAdsPopupController BuildRemoveAdsPopup()
        {
            return BuildPopup<RemoveAdsPopupController>("RemoveAdsPopup",
                ("PopupRemoveAdsButton", c => c.RemoveAdsButtonListener), ("RemoveAdsCloseButton", c => c.CloseButtonListener));
        }

        /// <summary>
        /// With FreeHintsAmountText and FreeHintsBulb.
        /// </summary>
        public static FreeHintsPopupController BuildFreeHintsPopup()
        {
            FreeHintsPopupController controller = BuildPopup<FreeHintsPopupController>("FreeHintsPopup",
                ("FreeHintsUseButton", c => c.UseButtonListener));
            controller.AmountText = MakeText("FreeHintsAmountText", controller.transform);
            controller.BulbImage = MakeUi("FreeHintsBulb", controller.transform).AddComponent<Image>();
            controller.BulbImage.sprite = new Sprite();
            return controller;
        }

        /// <summary>
        /// Its rate button is PopupRateButton: "RateButton" is the intro's. Shown, as the card, over
        /// the loading screen, so its canvas draws above PopupManager's.
        /// </summary>
        public static RatePopupController BuildRatePopup()
        {
            RatePopupController controller = BuildPopup<RatePopupController>("RatePopup",
                ("PopupRateButton", c => c.RateButtonListener), ("RateLaterButton", c => c.LaterButtonListener));
            controller.gameObject.AddComponent<Canvas>().sortingOrder = 2;
            return controller;
        }

        /// <summary>
        /// Inactive popup named name; its button is name without "Popup" plus "OkButton"
        /// ("NewMechanics1Popup" -> "NewMechanics1OkButton").
        /// </summary>
        public static SimplePopup BuildSimplePopup(string name)
        {
            return BuildPopup<SimplePopup>(name, (name.Replace("Popup", string.Empty) + "OkButton", c => c.SubmitButtonListener));
        }
    }
}
