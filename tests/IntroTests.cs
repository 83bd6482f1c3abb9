/*
 * Drives the intro screen end to end through scripted runs: each test starts a Run, feeds it
 * commands such as "click", "toggle", "wait" and "back", then checks shown objects, PlayerPrefs,
 * the user data, the active scene and what Engine and the service classes have recorded. Run.Prefs
 * seeds stored preferences before the scene starts, so a test fixes the player's level, Christmas,
 * premium, deprecated and promo state up front. Several tests start a second Run part way through
 * to check another starting state against the same expectations.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts;
using Assets.Scripts.Utils;
using UnityEngine;
using UnityEngine.UI;
using GamePlayer;
using Xunit;

namespace Tests
{
    public class IntroTests
    {
        /// <summary>
        /// Resolves the AudioSource on every read rather than once, so each access uses the
        /// controller Run.Find returns at that moment.
        /// </summary>
        private static AudioSource Music
        {
            get { return Run.Find<AudioSourceController>().GetComponent<AudioSource>(); }
        }

        [Fact]
        public void TogglesAndSettingsPopupStoreMusicSoundAndLanguage_BackClosesPopupThenQuits()
        {
            Run run = Run.Intro();
            // A fresh intro starts with music playing, the baseline the toggles below switch off.
            Assert.True(Music.isPlaying);

            // Toggling both switches on the intro stops the music at once and stores 0 under each
            // preference key.
            run.Do("toggle MusicToggle", "toggle SoundToggle");
            Assert.False(Music.isPlaying);
            Assert.Equal(0, PlayerPrefs.GetInt(UserData.IsMusicOnKey));
            Assert.Equal(0, PlayerPrefs.GetInt(UserData.IsSoundOnKey));

            // Opening, closing and reopening settings checks two things: the popup reads stored
            // state back (music toggle off), and reopening does not add a second apply handler,
            // since ApplyListener must hold exactly one delegate.
            run.Do("click SettingsButton", "click SettingsCloseButton", "click SettingsButton");
            Assert.True(Run.Shown("SettingsPopup"));
            Assert.False(Run.Find<SettingsPopupController>().MusicToggle.isOn);
            Assert.Single(Run.Handlers(typeof(SettingsPopupController), "ApplyListener", Run.Find<SettingsPopupController>()).GetInvocationList());
            // One music toggle, one language step and apply close the popup and commit all three:
            // music back on, sound still off, language index 1, which the localization manager
            // reports as French.
            run.Do("toggle SettingsMusicToggle", "click SettingsLanguageButton", "click SettingsApplyButton");
            Assert.False(Run.Shown("SettingsPopup"));
            Assert.True(Music.isPlaying);
            Assert.True(Run.User.IsMusicEnabled);
            Assert.False(Run.User.IsSoundEnabled);
            Assert.Equal(1, Run.User.SelectedLanguage);
            Assert.Equal("French", I2.Loc.LocalizationManager.CurrentLanguage);

            // Back first closes an open settings popup without quitting; only a second back, with
            // nothing open, quits.
            run.Do("click SettingsButton", "back");
            Assert.False(Run.Shown("SettingsPopup"));
            Assert.False(Engine.Quitted);
            run.Do("back");
            Assert.True(Engine.Quitted);
            Assert.Empty(Engine.Exceptions);

            // A player at lastLevel 13 who has not passed the intro level gets no Christmas popup,
            // and back then neither starts loading nor quits.
            Run.Intro(Run.Prefs(("lastLevel", 13))).Do("back");
            Assert.False(Run.Shown("ChristmasPopup"));
            Assert.False(Run.Shown("LoadingScreen"));
            Assert.False(Engine.Quitted);
        }

        [Fact]
        public void PlayTweensButtonsAway_PlayerGetsUp_LoadingShowsLevel_TileDrops_FreePlayerAt20Plays19()
        {
            // The Christmas popup is marked as already shown so it does not cover the Play button.
            Run run = Run.Intro(Run.Prefs(("isIntroLevelPassed", 1), ("lastLevel", 20), ("currentLevel", 15), (UserData.IsChristmasPopupShownKey, 1)));
            Transform play = Run.Obj("PlayButton").transform;
            float playY = play.localPosition.y;

            // With lastLevel 20 and currentLevel 15, Play selects 19: a free player is held below
            // level 20. Within a second the button has slid more than 250 units down and the intro
            // player has zero rotation.
            run.Do("click PlayButton", "wait 1");
            Assert.Equal(19, Run.User.SelectedLevel);
            Assert.True(play.localPosition.y < playY - 250f);
            Assert.True(Run.Obj("IntroPlayer").transform.localEulerAngles == Vector3.zero);
            Assert.False(Run.Shown("LoadingScreen"));

            // Titles are one-based, so selected index 19 shows as "Level 20"; the scene itself
            // switches only half a second after loading appears, and currentLevel is then stored
            // as 19.
            run.Do("wait 2");
            Assert.True(Run.Shown("LoadingScreen"));
            Assert.Equal("Level 20", Run.Find<PopupManager>().LoadingTitle.text);
            Assert.Equal("IntroScene", Engine.ActiveScene);
            run.Do("wait 0.5");
            Assert.Equal("GameScene", Engine.ActiveScene);
            Assert.Equal(19, PlayerPrefs.GetInt("currentLevel"));

            // Pressed while the buttons still slide in, they slide back to where they started.
            run = new Run(Run.Prefs((UserData.IsChristmasPopupShownKey, 1))).Do("wait 3.1");
            playY = Run.Obj("PlayButton").transform.localPosition.y;
            run.Do("click PlayButton", "wait 1.5");
            // Exact float equality: the reverse slide must end precisely at the y recorded
            // mid-slide.
            Assert.Equal(playY, Run.Obj("PlayButton").transform.localPosition.y);
        }

        [Fact]
        public void PremiumAndRemoveAdsAskBillingWhichAnswersUnpaid_NothingGranted_DeprecatedPlayerSeesRemoveAds()
        {
            Run run = Run.Intro();
            List<string> asked = new List<string>();
            // Records every SKU the game asks billing for, so the test can check which product
            // each button requests.
            AndroidInAppPurchaseManager.ActionProductPurchased += r => asked.Add(r.Purchase.SKU);
            // A player who is not deprecated sees no remove-ads button; the deprecated run below
            // sees it and loses the premium button instead.
            Assert.False(Run.Shown("RemoveAdsButton"));

            // Two Premium clicks and one buy leave the popup open with exactly one request, so the
            // repeated click opened nothing extra and the unpaid answer does not close the popup.
            run.Do("click PremiumButton", "click PremiumButton", "click PremiumBuyButton");
            Assert.True(Run.Shown("PremiumPopup"));
            Assert.Equal(new[] { StoreController.PremiumId }, asked);
            // Closing and restoring grants nothing: not premium and zero hints.
            run.Do("click PremiumCloseButton", "click RestorePurchasesButton");
            Assert.False(Run.Shown("PremiumPopup"));
            Assert.False(Run.User.IsPremium);
            Assert.Equal(0, Run.User.HintsAvailable);

            run = Run.Intro(Run.Prefs((UserData.IsDeprecatedKey, 1)));
            asked.Clear();
            AndroidInAppPurchaseManager.ActionProductPurchased += r => asked.Add(r.Purchase.SKU);
            Assert.False(Run.Shown("PremiumButton"));
            run.Do("click RemoveAdsButton");
            Assert.Equal(new[] { StoreController.RemoveAdsId }, asked);
            Assert.False(Run.User.AdsRemoved);
            // No purchase completed, so neither Wizzo nor analytics may record a purchase event.
            Assert.Empty(Wizzo.Events);
            Assert.DoesNotContain(GameAnalyticsSDK.GameAnalytics.Events, e => e.StartsWith("business"));
        }

        [Fact]
        public void Taps_ButtonUnderChristmasPopupOrBlockerGetsNone_PlayTwiceRunsOnce()
        {
            // Intro passed and lastLevel 13 bring up the Christmas popup, which must swallow the
            // first Play click: the button stays where it was.
            Run run = Run.Intro(Run.Prefs(("isIntroLevelPassed", 1), ("currentLevel", 3), ("lastLevel", 13)));
            Transform play = Run.Obj("PlayButton").transform;
            float playY = play.localPosition.y;
            run.Do("click PlayButton", "wait 1");
            Assert.Equal(playY, play.localPosition.y);
            // After the popup closes, two quick Play clicks move the button away once.
            run.Do("click ChristmasCloseButton", "click PlayButton", "click PlayButton", "wait 1");
            Assert.True(play.localPosition.y < playY - 250f);
            // In the game a swipe up shows UndoBlocker, and a Home click under it must leave the
            // game scene in place.
            run.Do("wait 5").Swipe("up");
            Assert.True(Run.Shown("UndoBlocker"));
            run.Do("click HomeButton", "wait 0.1");
            Assert.Equal("GameScene", Engine.ActiveScene);
        }

        [Fact]
        public void RateOpensStorePage_AchievementsDialogOnlyWhenNotSignedIn()
        {
            // Rate opens the store page; achievements while signed in show no dialog.
            Run run = Run.Intro();
            run.Do("click RateButton", "click AchievementsButton");
            Assert.Equal(new[] { "https://play.google.com/store/apps/details?id=com.example.app" }, Engine.OpenedUrls);
            Assert.Empty(AndroidDialog.Shown);

            // With NoSignIn the achievements button shows a single not-signed-in dialog instead.
            Run.Intro(null, new Options { NoSignIn = true }).Do("click AchievementsButton");
            Assert.Equal(new[] { "Google Play Services: Player Not Signed In" }, AndroidDialog.Shown);
        }

        [Fact]
        public void IntroOffersChristmasPackPast12_ChristmasLevelHasThemeMusicAndMechanicsPopup()
        {
            // Past level 12 the intro offers the Christmas pack, and the loading title is set to
            // "Christmas Pack" while the popup is up.
            Run run = Run.Intro(Run.Prefs(("isIntroLevelPassed", 1), ("lastLevel", 13)));
            Assert.True(Run.Shown("ChristmasPopup"));
            Assert.Equal("Christmas Pack", Run.Find<PopupManager>().LoadingTitle.text);
            // Accepting moves to the Christmas map and sets IsChristmasMap; back on that map does
            // not quit.
            run.Do("click ChristmasAcceptButton", "wait 0.1");
            Assert.Equal("ChristmasMapScene", Engine.ActiveScene);
            Assert.True(Run.User.IsChristmasMap);
            run.Do("back");
            Assert.False(Engine.Quitted);

            // Christmas index 10 shows as "Level 11 - Rolling on"; the level plays the christmas
            // clip, uses a Theme5Tile material somewhere, and, with the mechanics flag at 0, shows
            // the new-mechanics popup, whose OK stores 1.
            run = Run.Christmas(10, Run.Prefs((UserData.ShowMechanics1PopupKey, 0)), new Options { Debug = true });
            Assert.Equal("Level 11 - Rolling on", Run.Find<PopupManager>().LoadingTitle.text);
            Assert.Equal("christmas", Run.Find<Assets.Scripts.Game.GameController>().GetComponent<AudioSource>().clip.name);
            Assert.Contains(Engine.Objects, o => o.GetComponent<Renderer>()?.material?.name == "Theme5Tile");
            Assert.True(Run.Shown("NewMechanics1Popup"));
            run.Do("click NewMechanics1OkButton");
            Assert.False(Run.Shown("NewMechanics1Popup"));
            Assert.Equal(1, PlayerPrefs.GetInt(UserData.ShowMechanics1PopupKey));

            // Winning a Christmas level and pressing Next returns to the Christmas map rather than
            // the next level.
            run.Do("click WinButton", "wait 3", "click NextButton", "wait 2");
            Assert.Equal("ChristmasMapScene", Engine.ActiveScene);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void ChristmasRules_GameOffersPackAtLevel12_FreePlayerGoesBackToMapAfterThreeLevels()
        {
            Options debug = new Options { Debug = true };
            // Index 11 shows no pack offer at start; only winning it and pressing Next brings up
            // the Christmas popup.
            Run run = Run.Level(11, null, debug);
            Assert.False(Run.Shown("ChristmasPopup"));
            run.Do("click WinButton", "wait 3", "click NextButton", "wait 2");
            Assert.True(Run.Shown("ChristmasPopup"));
            run.Do("click ChristmasAcceptButton", "wait 1.5");
            Assert.Equal("ChristmasMapScene", Engine.ActiveScene);
            Assert.True(Run.User.IsChristmasMap);
            // After the move to the map, GesturesController's back and swipe handlers are null, so
            // the left game scene no longer reacts to gestures.
            Assert.Null(Run.Handlers(typeof(GesturesController), "BackButtonListener"));
            Assert.Null(Run.Handlers(typeof(GesturesController), "SwipeListener"));

            // Closing it instead gives the level back.
            Run.Level(11, null, debug).Do("click WinButton", "wait 3", "click NextButton", "wait 2", "click ChristmasCloseButton").Swipe("down");
            // StepNumber 1 shows the swipe after closing the offer counted as a move on the board.
            Assert.Equal(1, Run.Find<Scripts.Game.BoardController>().StepNumber);

            // A free player on Christmas index 2 returns to the map after winning, with
            // LastChristmasLevel raised to 3.
            run = Run.Christmas(2, Run.Prefs((UserData.IsPremiumKey, 0)), debug);
            run.Do("click WinButton", "wait 3", "click NextButton", "wait 2");
            Assert.Equal(3, Run.User.LastChristmasLevel);
            Assert.Equal("ChristmasMapScene", Engine.ActiveScene);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void DebugShowsWin_BackGoesOnFromCardClosesPopupThenLeavesToMap_HomeOpensIntro()
        {
            // Debug mode shows the WinButton; the title again counts from one, so index 5 is
            // "Level 6 - Bright idea".
            Run run = Run.Level(5, null, new Options { Debug = true });
            Assert.Equal("Level 6 - Bright idea", Run.Find<PopupManager>().LoadingTitle.text);
            Assert.True(Run.Shown("WinButton"));
            run.Do("click WinButton", "wait 5");
            Assert.True(Run.Shown("LevelCompleteScene"));
            // Back on the level-complete card goes on to the next level: analytics names levels by
            // index, so winning index 5 starts Level6pack0.
            run.Do("back", "wait 2");
            Assert.False(Run.Shown("LevelCompleteScene"));
            Assert.Contains("progression Start Level6pack0", GameAnalyticsSDK.GameAnalytics.Events);
            // The hint popup hides ButtonsPanel, and back closes the popup and restores the panel
            // without leaving the game scene.
            run.Do("click HintButton");
            Assert.True(Run.Shown("HintPopup"));
            Assert.False(Run.Shown("ButtonsPanel"));
            run.Do("back");
            Assert.False(Run.Shown("HintPopup"));
            Assert.True(Run.Shown("ButtonsPanel"));
            run.Do("wait 1");
            Assert.Equal("GameScene", Engine.ActiveScene);
            run.Do("click MapButton", "wait 1");
            Assert.Equal("MapScene", Engine.ActiveScene);

            // Without Debug there is no WinButton, and Home returns to the intro.
            run = Run.Level(5);
            Assert.False(Run.Shown("WinButton"));
            run.Do("click HomeButton", "wait 0.1");
            Assert.Equal("IntroScene", Engine.ActiveScene);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void PromoStickerSlidesIn_ClickReportsAndOpensPopup_TakingHidesItForGood()
        {
            Run run = Run.Intro();
            RectTransform sticker = Run.Find<CrossPromoController>().buttonTransform;
            run.Do("wait 3");
            // Three seconds in, the sticker has slid fully in to anchored y 0.
            Assert.Equal(0f, sticker.anchoredPosition.y);

            run.Do("click CrossPromoButton");
            Assert.Contains("design crossPromo:clicked", GameAnalyticsSDK.GameAnalytics.Events);
            Assert.True(Run.Shown("CrossPromoPopup"));
            // Taking the offer closes the popup, hides the sticker and stores IsPromoClicked,
            // which keeps the sticker hidden on later intros.
            run.Do("click PromoTakeButton");
            Assert.False(Run.Shown("CrossPromoPopup"));
            Assert.False(Run.Shown("CrossPromoSticker"));
            Assert.True(Run.User.IsPromoClicked);

            Run.Intro(Run.Prefs((UserData.IsPromoClickedKey, 1)));
            Assert.False(Run.Shown("CrossPromoSticker"));
        }
    }
}
