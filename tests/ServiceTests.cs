/*
 * Exercises the game's service links, namely achievements, analytics, billing, interstitial ads,
 * cloud saves, PlayFab title data, local notifications and frame-rate quality, by driving Runs and
 * reading back the JSON files written in run.DataFolder, PlayerPrefs, user data and recorded
 * events. Helpers write files into a run's folder either before launch, through the Run
 * constructor's folder callback, or later through run.DataFolder, so a test chooses what a service
 * returns. Restart repeats swipe-and-restart cycles that count toward interstitials, and
 * NoAdTimeGap zeroes the ad time threshold on the live controller, so it must follow the level
 * load and precede the restarts it should affect.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assets.Scripts;
using Assets.Scripts.Utils;
using GamePlayer;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;
using Analytics = GameAnalyticsSDK.GameAnalytics;

namespace Tests
{
    public class ServiceTests
    {
        /// <summary>
        /// Every value is a quoted string; the bad-data test swaps the "130" and "5" entries for
        /// non-numbers, so those two strings must each appear only once here.
        /// </summary>
        private const string TitleData = "{\"amountInHint1\":\"3\",\"amountInHint2\":\"9\",\"amountInHint3\":\"20\",\"amountInHint4\":\"130\","
            + "\"levelsPlayedBeforeShowAd\":\"2\",\"restartLevelsBeforeShowAd\":\"1\",\"minutesToWaitBeforeFreeHintOffered\":\"5\"}";

        private static JObject File(Run run, string name)
        {
            // Throws if the file is missing or its text is not a JSON object, which fails the
            // calling test.
            return JObject.Parse(System.IO.File.ReadAllText(Path.Combine(run.DataFolder, name)));
        }

        private static void Write(string folder, string name, string json)
        {
            // Overwrites any existing file of that name.
            System.IO.File.WriteAllText(Path.Combine(folder, name), json);
        }

        /// <summary>
        /// savedgames.json holding these snapshots (a description is a bare level or GameDataVO JSON).
        /// </summary>
        private static void Saves(string folder, params (string Title, string Description, long Stamp)[] saves)
        {
            // Keyed by title, so duplicate titles throw in ToDictionary; for example ("Old", "7",
            // 1) becomes "Old": {"Title": "Old", "Description": "7", "LastModifiedTimestamp": 1}.
            Write(folder, "savedgames.json", Newtonsoft.Json.JsonConvert.SerializeObject(
                saves.ToDictionary(s => s.Title, s => new { s.Title, s.Description, LastModifiedTimestamp = s.Stamp })));
        }

        /// <summary>
        /// A swipe (so that restart is offered) and a restart, n times.
        /// </summary>
        private static void Restart(Run run, string swipe, int n)
        {
            for (int i = 0; i < n; i++)
            {
                run.Swipe(swipe).Do("click RestartButton", "wait 2.5");
            }
        }

        /// <summary>
        /// Builds the scene's HeyzapController as with a zero interstitial time gap (the gap counts
        /// wall-clock seconds, which a test does not wait).
        /// </summary>
        private static void NoAdTimeGap()
        {
            // Sets the private field by name on the controller found now, so it only affects the
            // scene already loaded.
            Scenes.Set(Run.Find<HeyzapController>(), "_interstitialAdTimeThreshold", 0);
        }

        [Fact]
        public void MovesLossHintShareWinAndLevel2ReachGooglePlayAchievements()
        {
            // Level 52 with one hint and the undo introduction already seen, so neither blocks the
            // scripted steps.
            Run run = Run.Level(52, Run.Prefs(("hintsAvailable", 1), (UserData.IsUndoIntroducedKey, 1)), new Options { Debug = true });
            // Two swipes, a hint, a win and a share must leave TRAVELER and NOMAD at two steps,
            // HAND_IN_NEED and SOCIAL_BOT unlocked and VENI_VIDI_VICI absent; the win counter is 1
            // and Wizzo gets ACHIEVEMENT before LEVELCOMPLETE.
            run.Swipe("down", "right").Do("wait 3", "click HintButton", "click WinButton", "wait 3", "click ShareButton", "click NextButton");
            JObject achievements = File(run, "achievements.json");
            Assert.Equal(2, (int)achievements["ACHIEVEMENT_ID_TRAVELER"]["CurrentSteps"]);
            Assert.Equal(2, (int)achievements["ACHIEVEMENT_ID_NOMAD"]["CurrentSteps"]);
            Assert.Equal("UNLOCKED", (string)achievements["ACHIEVEMENT_ID_HAND_IN_NEED"]["State"]);
            Assert.Equal("UNLOCKED", (string)achievements["ACHIEVEMENT_ID_SOCIAL_BOT"]["State"]);
            Assert.Null(achievements["ACHIEVEMENT_ID_VENI_VIDI_VICI"]);
            Assert.Equal(0, PlayerPrefs.GetInt("currentLoseSessoin"));
            Assert.Equal(1, PlayerPrefs.GetInt("currentWinSessoin"));
            Assert.Equal(new[] { "action ACHIEVEMENT", "action LEVELCOMPLETE" }, Wizzo.Events);

            // Winning index 1 unlocks FIRST_STEPS.
            run = Run.Level(1, null, new Options { Debug = true }).Do("click WinButton", "wait 3");
            Assert.Equal("UNLOCKED", (string)File(run, "achievements.json")["ACHIEVEMENT_ID_FIRST_STEPS"]["State"]);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void LevelStartHintLoseRateShareAndWinReachGameAnalytics()
        {
            Run run = Run.Level(9, Run.Prefs(("hintsAvailable", 1)), new Options { Debug = true });
            run.Do("click HintButton").Swipe("right").Do("click RestartButton", "wait 2.5");
            run.Do("click WinButton", "wait 3", "click PopupRateButton", "click ShareButton", "click NextButton", "wait 2");
            // The whole sequence is compared, so any extra or reordered event fails; rate and
            // share already name the next level (level10, 10pack0) while progression keeps level 9
            // until Next starts Level10pack0.
            Assert.Equal(new[]
            {
                "progression Start Level9pack0", "design hintUsed:normal:level9pack0", "progression Start Level9pack0",
                "progression Fail Level9pack0", "progression Start Level9pack0", "progression Complete Level9pack0",
                "design rate:level10:submit", "design share:10pack0", "progression Start Level10pack0"
            }, Analytics.Events);
            Assert.Contains("https://play.google.com/store/apps/details?id=com.example.puzzlegame", Engine.OpenedUrls);
            Assert.True(Run.User.IsRated);
        }

        [Fact]
        public void StoreGrantsNothingWithoutVerifiedPurchase()
        {
            Run run = Run.Intro();
            // Each product gets an order id, JSON and signature in the billing inventory, none of
            // which the game may accept without its own verification.
            foreach (string sku in new[] { StoreController.RemoveAdsId, StoreController.PremiumId, StoreController.Hints0Id })
            {
                AndroidInAppPurchaseManager.Client.Inventory.AddPurchase(new GooglePurchaseTemplate
                {
                    SKU = sku, OrderId = "GPA.1", OriginalJson = "{\"productId\":\"" + sku + "\"}", Signature = "c2lnbmF0dXJl"
                });
            }
            // Restore grants nothing although the inventory still reports the hint pack as bought,
            // so the refusal comes from the game's check, not an empty inventory.
            run.Do("click RestorePurchasesButton");
            Assert.False(Run.User.AdsRemoved);
            Assert.False(Run.User.IsPremium);
            Assert.Equal(0, Run.User.HintsAvailable);
            Assert.True(AndroidInAppPurchaseManager.Client.Inventory.IsProductPurchased(StoreController.Hints0Id));
            Assert.Empty(Wizzo.Events);
        }

        [Fact]
        public void InterstitialAfterThreeRestarts_TenthOffersRemoveAdsToDeprecated()
        {
            // A deprecated player starts with 9 interstitials closed, one short of the remove-ads
            // offer.
            Run run = Run.Level(6, Run.Prefs((UserData.IsDeprecatedKey, 1), (UserData.InterstitialClosedKey, 9)));
            NoAdTimeGap();
            // Three restarts close no interstitial; the fourth closes one, and reaching 10 shows
            // RemoveAdsPopup with audio not paused.
            Restart(run, "left", 3);
            Assert.Equal(9, Run.User.InterstitialClosed);
            Assert.False(Run.Shown("RemoveAdsPopup"));
            Restart(run, "left", 1);
            Assert.Equal(10, Run.User.InterstitialClosed);
            Assert.True(Run.Shown("RemoveAdsPopup"));
            Assert.False(AudioListener.pause);
            // The popup's buy button closes it without granting ad removal.
            run.Do("click PopupRemoveAdsButton");
            Assert.False(Run.Shown("RemoveAdsPopup"));
            Assert.False(Run.User.AdsRemoved);
            Assert.Empty(Engine.Exceptions);

            // A game scene left for the intro no longer answers.
            run = Run.Level(6, Run.Prefs((UserData.IsDeprecatedKey, 1), (UserData.InterstitialClosedKey, 9))).Do("click HomeButton", "wait 0.1", "click PlayButton", "wait 5");
            NoAdTimeGap();
            // After Home and Play the four restarts must bring up no popup that the buy button
            // would close.
            Restart(run, "left", 4);
            run.Do("click PopupRemoveAdsButton");
            Assert.False(Run.Find<PopupManager>().IsPopupShown());
        }

        [Fact]
        public void Interstitial_NeverUpToLevel5_NorWithAdsRemoved_NorWithinTheTimeGap()
        {
            // Three cases, each expecting no interstitial after four restarts: level 5, level 6
            // with ads removed, and level 6 with the default time gap left in place.
            foreach ((int level, int adsRemoved, bool gap) in new[] { (5, 0, false), (6, 1, false), (6, 0, true) })
            {
                Run run = Run.Level(level, Run.Prefs((UserData.AdsRemovedKey, adsRemoved)));
                if (!gap)
                {
                    NoAdTimeGap();
                }
                Restart(run, level == 5 ? "right" : "left", 4);
                Assert.Equal(0, Run.User.InterstitialClosed);
            }
        }

        [Fact]
        public void CloudLoadMergesHighest_SavesOneSnapshot_ConflictOnPauseMergesEachCounter()
        {
            // Local lastLevel 3, a bare "7" snapshot, a JSON snapshot with 5 and Christmas 4, and
            // a cloud value of 9: the load keeps the highest of each counter, level 9 and
            // Christmas 4.
            Run run = new Run(Run.Prefs(("lastLevel", 3)), null, folder =>
            {
                Saves(folder, ("Old", "7", 1), ("Other", "{\"LastUnlockedLevel\":5,\"LastUnlockedChristmasLevel\":4}", 2));
                Write(folder, "icloud.json", "{\"LastUnlockLevel\":{\"Value\":\"9\",\"Stamp\":1}}");
            });
            run.Do("wait 4");
            Assert.Equal(9, Run.User.LastLevel);
            Assert.Equal(4, Run.User.LastChristmasLevel);
            Assert.Equal((4, 4), (PlayerPrefs.GetInt("lastChristmasLevel"), PlayerPrefs.GetInt("currentChristmasLevel")));
            JObject saved = File(run, "savedgames.json");
            // Both old snapshots are replaced by one whose description holds the merged counters,
            // and the cloud value is rewritten with the same JSON.
            Assert.Equal(new[] { "Roofbot" }, saved.Properties().Select(p => p.Name));
            Assert.Equal("{\"LastUnlockedLevel\":9,\"LastUnlockedChristmasLevel\":4}", (string)saved["Roofbot"]["Description"]);
            Assert.Equal("{\"LastUnlockedLevel\":9,\"LastUnlockedChristmasLevel\":4}", (string)File(run, "icloud.json")["LastUnlockLevel"]["Value"]);

            // Stamped one hour (3,600,000 ms) ahead so the remote snapshot is newer; the
            // pause-resume conflict then merges per counter, taking level 30 from remote but
            // keeping Christmas 4 over remote 1, and level 30 marks the player deprecated.
            long later = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() + 3600000;
            Saves(run.DataFolder, ("Roofbot", "{\"LastUnlockedLevel\":30,\"LastUnlockedChristmasLevel\":1}", later));
            run.Do("pause", "resume", "wait 0.1");
            Assert.Equal(30, Run.User.LastLevel);
            Assert.True(Run.User.IsDeprecated);
            Assert.Equal("{\"LastUnlockedLevel\":30,\"LastUnlockedChristmasLevel\":4}", (string)File(run, "savedgames.json")["Roofbot"]["Description"]);

            List<string> asked = new List<string>();
            AndroidInAppPurchaseManager.ActionProductPurchased += r => asked.Add(r.Purchase.SKU);
            // A deprecated player's Premium button asks for remove-ads and opens no premium popup.
            run.Do("click PremiumButton");
            Assert.False(Run.Shown("PremiumPopup"));
            Assert.Equal(new[] { StoreController.RemoveAdsId }, asked);
            Assert.Empty(Engine.Exceptions);

            // A conflict with a snapshot that holds a bare level number.
            run = new Run().Do("wait 4");
            // A conflicting snapshot holding a bare "40" is read as a level number.
            Saves(run.DataFolder, ("Roofbot", "40", later));
            run.Do("pause", "resume", "wait 0.1");
            Assert.Equal(40, Run.User.LastLevel);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void SyncProgress_RaisesOnlyAndClampsFreePlayersTo19_DeprecatesAbove20_CapsAt99()
        {
            // From local level 12: "5" leaves 12 since sync only raises; "20" gives 20 but selects
            // 19 for a free player; "25" deprecates and selects 25; a JSON 120 is capped at 99.
            foreach ((string remote, int last, int selected, bool deprecated) in new[]
            {
                ("5", 12, 12, false), ("20", 20, 19, false), ("25", 25, 25, true), ("{\"LastUnlockedLevel\":120}", 99, 99, true)
            })
            {
                new Run(Run.Prefs(("lastLevel", 12), ("currentLevel", 12), (UserData.IsChristmasPopupShownKey, 1)), null,
                    folder => Saves(folder, ("S", remote, 1))).Do("wait 4");
                Assert.Equal((last, selected, deprecated), (Run.User.LastLevel, Run.User.SelectedLevel, Run.User.IsDeprecated));
                Assert.Empty(Engine.Exceptions);
            }
        }

        [Fact]
        public void PlayFabLoginWithDeviceId_TitleDataSetsHintPacksAdThresholdsAndFreeHintWait()
        {
            // Title data is written before launch so the first PlayFab login reads it.
            Run run = new Run(Run.Prefs(("isIntroLevelPassed", 1), ("currentLevel", 3), ("lastLevel", 3)), null,
                folder => Write(folder, "titledata.json", TitleData));
            run.Do("wait 4", "click PlayButton", "wait 5");
            string device = System.IO.File.ReadAllText(Path.Combine(run.DataFolder, "DeviceId.txt")).Trim();
            // playfab.json maps the device id from DeviceId.txt to the PlayFabId the controller
            // holds.
            Assert.Equal((string)File(run, "playfab.json")[device], Run.Find<PlayFabController>().PlayFabId);
            // Hint packs follow the title data in order, and 5 minutes becomes 300 seconds.
            Assert.Equal(new[] { 3, 9, 20, 130 }, Run.Find<StoreController>().HintsIdToCountDictionary.Values);
            Assert.Equal(300, Run.User.SecondsToWaitBeforeFreeHintOffered);

            // Two restarts then close one interstitial, a count that rests on the ad thresholds
            // read from the title data.
            NoAdTimeGap();
            Restart(run, "right", 2);
            Assert.Equal(1, Run.User.InterstitialClosed);
        }

        [Fact]
        public void PlayFab_BadTitleDataFallsBackToDefaults()
        {
            Run run = new Run(null, null, folder => Write(folder, "titledata.json",
                TitleData.Replace("\"130\"", "\"many\"").Replace("\"5\"", "\"soon\"")));
            run.Do("wait 4");
            // One bad hint amount drops the whole set to 2, 8, 18, 120, including the three valid
            // values, and the bad minutes fall back to 1800 seconds.
            Assert.Equal(new[] { 2, 8, 18, 120 }, Run.Find<StoreController>().HintsIdToCountDictionary.Values);
            Assert.Equal(1800, Run.User.SecondsToWaitBeforeFreeHintOffered);
        }

        [Fact]
        public void PauseSchedulesThreeReminders_LaunchFromOneIsReported_VideoOffersFreeHintReminder()
        {
            Run run = Run.Intro();
            // Pause, resume, pause leaves exactly three reminders, so a second pause does not
            // stack another set.
            run.Do("pause", "resume", "pause");
            Assert.Equal(new[] { 86400, 259200, 604800 }, AndroidNotificationManager.Scheduled.Select(n => n.Time));
            // The second reminder's id is stored under churn_prevention_2, which lets a later
            // launch match it.
            int second = AndroidNotificationManager.Scheduled[1].Id;
            Assert.Equal(second, PlayerPrefs.GetInt("churn_prevention_2"));

            // Launching with that id reports the notification to analytics.
            run = Run.Level(5, Run.Prefs(("churn_prevention_2", second)), new Options { NotificationId = second });
            Assert.Contains("design notification:local:churn_prevention_2", Analytics.Events);
            // Watching a hint video offers the notify popup; accepting enables notifications and
            // schedules a single free-hint reminder at 1800 seconds.
            run.Do("click HintButton", "click HintWatchButton");
            Assert.True(Run.Shown("NotifyPopup"));
            run.Do("click NotifyButton");
            Assert.True(Run.User.IsNotifyEnabled);
            AndroidNotificationBuilder reminder = AndroidNotificationManager.Scheduled.Single();
            Assert.Equal(("Come back now to get a FREE HINT!", 1800), (reminder.Message, reminder.Time));
            Assert.Contains("design hintVideoNotify:notify", Analytics.Events);
            // A pause then adds the three churn reminders after the free-hint one, in time order.
            run.Do("pause");
            Assert.Equal(new[] { 1800, 86400, 259200, 604800 }, AndroidNotificationManager.Scheduled.Select(n => n.Time));
        }

        [Fact]
        public void SustainedLowFrameRateDropsQualityOnceAndMarksWeakDevice_FpsLabelInItsColour()
        {
            Run run = new Run(null, new Options { FrameRate = 10 });
            // At a steady 10 fps the quality drops to 1 by 94 seconds, and the label shows 1000 /
            // 10 = 100.0 ms in red.
            run.Do("wait 94");
            Assert.Equal(1, QualitySettings.GetQualityLevel());
            Assert.Equal("10 fps (100.0 ms)", GUI.LastLabel);
            Assert.True(GUI.LastStyle.normal.textColor == Color.red);
            // Fifteen more seconds drop it to 0 and mark the device as weak.
            run.Do("wait 15");
            Assert.Equal(0, QualitySettings.GetQualityLevel());
            Assert.True(Run.User.WeakDevice);

            // A stored weak-device flag starts at quality 0 at once; at 30 fps the label shows
            // 1000 / 30 rounded to 33.3 ms in yellow.
            new Run(Run.Prefs((UserData.WeakDeviceKey, 1))).Do("wait 4");
            Assert.Equal(0, QualitySettings.GetQualityLevel());
            Assert.Equal("30 fps (33.3 ms)", GUI.LastLabel);
            Assert.True(GUI.LastStyle.normal.textColor == Color.yellow);
        }
    }
}
