/*
 * Turns game events into achievement calls and keeps the streak and count values those
 * achievements depend on in PlayerPrefs. The constructor reads the saved counters and finds the
 * scene objects it needs. SetGameController then wires the level-passed, level-failed, move, hint
 * and share events of a GameController to the listener methods. Each listener updates its
 * counters, saves them at once, and asks the nested resolver to unlock, reveal or increment an
 * achievement by id. The resolver subclasses map those calls to Google Play or Game Center and
 * supply the id strings through static fields set in their constructors.
 */
using System;
using Assets.Scripts.Game;
using Assets.Scripts.Utils;
using UnityEngine;
using SA.Common.Pattern;

namespace Assets.Scripts.Utils
{
    public class AchievementController
    {
        /// <summary>
        /// PlayerPrefs names of the saved counters. Changing one makes existing players lose it.
        /// </summary>
        private const string CurrentWinSession = "currentWinSessoin";

        private const string CurrentLoseSession = "currentLoseSessoin";

        private const string PlayerMovesNumber = "playerMovesNumber";

        private const string CleanBoardsNumber = "cleanBoardsNumber";

        private const string AlternatePath = "alternatePath";

        /// <summary>
        /// Levels with SelectedLevel at or below this value count as tutorial, and passing exactly
        /// this level unlocks FirstSteps.
        /// </summary>
        private const int TutorialLastLevel = 2;

        /// <summary>
        /// Wins since the last failure, reset to 0 by LevelFailedListener.
        /// </summary>
        private int _currentWinSession;

        /// <summary>
        /// Failures since the last win, cleared after each non-tutorial win once the win-time
        /// checks have read it.
        /// </summary>
        private int _currentLoseSession;

        /// <summary>
        /// Count of non-tutorial moves, also read directly by IosAchievementResolver to work out
        /// percentage progress.
        /// </summary>
        private int _totalStepsNumber;

        private int _cleanBoardsNumber;

        /// <summary>
        /// Running total of wins on a non-original path: at 2 the IllDoItMyWay achievement is
        /// revealed, and at 3 or more it is unlocked.
        /// </summary>
        private int _alternatePath;

        private GameController _gameController;

        private readonly LevelController _levelController;

        private UserData _userData;

        private AchievementResolver _achievementResolver;

        private WizzoController _wizzoController;

        /// <summary>
        /// FindObjectOfType returns null when no such object is loaded, so LevelController,
        /// UserData and WizzoController must already be in the scene when this runs.
        /// PlayerPrefs.GetInt returns 0 for keys never saved, so a first run starts every counter
        /// at zero. The resolver created here is always the Android one.
        /// </summary>
        public AchievementController()
        {
            this._levelController = UnityEngine.Object.FindObjectOfType<LevelController>();
            this._userData = UnityEngine.Object.FindObjectOfType<UserData>();
            this._wizzoController = UnityEngine.Object.FindObjectOfType<WizzoController>();
            this._currentWinSession = PlayerPrefs.GetInt(CurrentWinSession);
            this._cleanBoardsNumber = PlayerPrefs.GetInt(CleanBoardsNumber);
            this._currentLoseSession = PlayerPrefs.GetInt(CurrentLoseSession);
            this._totalStepsNumber = PlayerPrefs.GetInt(PlayerMovesNumber);
            this._alternatePath = PlayerPrefs.GetInt(AlternatePath);
            this._achievementResolver = new AndroidAchievementResolver();
        }

        public void LoadAchievements()
        {
            // Both handlers unsubscribe themselves, so each call to this method handles one load
            // result and one update result. They are subscribed before the load request so they
            // are in place when the result arrives.
            GooglePlayManager.ActionAchievementsLoaded += OnAchievementsLoaded;
            GooglePlayManager.ActionAchievementUpdated += OnAchievementUpdated;
            Singleton<GooglePlayManager>.Instance.LoadAchievements();
        }

        /// <summary>
        /// The handler removes itself whatever the result, so only the first achievement update
        /// after LoadAchievements reaches it. On OK it records an achievement action with
        /// _wizzoController.
        /// </summary>
        private void OnAchievementUpdated(GP_AchievementResult result) {
            GooglePlayManager.ActionAchievementUpdated -= OnAchievementUpdated;
            if(result.Response == GP_GamesStatusCodes.OK) {
                Debug.Log("Achievement Unlocked Wizzo - " + result.achievementId + " " + result.Response);
                this._wizzoController.TrackAction(Wizzo.ACTION.ACHIEVEMENT);
            }
        }

        /// <summary>
        /// On failure it returns without logging anything, though it has already unsubscribed.
        /// </summary>
        private void OnAchievementsLoaded (GooglePlayResult result) {
            GooglePlayManager.ActionAchievementsLoaded -= OnAchievementsLoaded;

            if(result.IsSucceeded == false) {
                return;
            }

            foreach(GPAchievement a in Singleton<GooglePlayManager>.Instance.Achievements) {
                Debug.Log(a.Id);
                Debug.Log(a.Name);
                Debug.Log(a.Description);
                Debug.Log(a.Type);
                Debug.Log(a.State);
                Debug.Log(a.CurrentSteps);
                Debug.Log(a.TotalSteps);
            }

            Debug.Log("Total Achievements:" + Singleton<GooglePlayManager>.Instance.Achievements.Count);
        }

        private bool IsTutorialMode()
        {
            return this._userData.SelectedLevel <= TutorialLastLevel;
        }

        /// <summary>
        /// Must be called before any listener can fire. Calling it again adds the handlers again,
        /// so every event would then be counted once per subscription.
        /// </summary>
        public void SetGameController(GameController gameController)
        {
            this._gameController = gameController;
            this._gameController.LevelPassedListener += this.LevelPassedListener;
            this._gameController.LevelFailedListener += this.LevelFailedListener;
            this._gameController.PlayerMoveListener += this.PlayerMovedListener;
            this._gameController.HintUsedListener += this.HintUsedListener;
            this._gameController.NativeShareListener += this.ShareListener;
        }

        /// <summary>
        /// Order matters here: the streak checks read _currentLoseSession before it is cleared at
        /// the end. So VeniVidiVici fires only for a win with no failure since the previous win,
        /// and NeverBackDown fires for a win after 10 or more failures. The win-streak checks test
        /// equality, so each of the three fires once as a streak reaches 5, 10 and 15, and a longer
        /// streak triggers nothing more.
        /// </summary>
        public void LevelPassedListener(bool isOriginalPath, bool isBoardClean, int colorNum)
        {
            if (!this.IsTutorialMode())
            {
                this._currentWinSession++;
                if (isBoardClean)
                {
                    this._cleanBoardsNumber++;
                    PlayerPrefs.SetInt(CleanBoardsNumber, this._cleanBoardsNumber);
                }
                if (!isOriginalPath)
                {
                    this._alternatePath++;
                    PlayerPrefs.SetInt(AlternatePath, this._alternatePath);
                }
                // Only the values 2, 4, 6 and 8 map to an achievement; any other colorNum unlocks
                // none of these four.
                if (colorNum == 2)
                {
                    this._achievementResolver.Brainy();
                }
                if (colorNum == 4)
                {
                    this._achievementResolver.Smart();
                }
                if (colorNum == 6)
                {
                    this._achievementResolver.Wise();
                }
                if (colorNum == 8)
                {
                    this._achievementResolver.Enlightened();
                }
                // This check runs on every non-tutorial win, not only alternate ones. At a count
                // of 2 only the reveal is sent. Once the count reaches 3, each later win sends the
                // unlock and then the reveal again.
                if (this._alternatePath >= 2)
                {
                    if (this._alternatePath >= 3)
                    {
                        this._achievementResolver.IllDoItMyWay();
                    }
                    this._achievementResolver.RevealIllDoItMyWay();
                }
                if (this._currentLoseSession == 0)
                {
                    this._achievementResolver.VeniVidiVici();
                }
                if (this._currentLoseSession >= 10)
                {
                    this._achievementResolver.NeverBackDown();
                }
                if (this._currentWinSession == 5)
                {
                    this._achievementResolver.RoofChampion();
                }
                if (this._currentWinSession == 10)
                {
                    this._achievementResolver.RoofHero();
                }
                if (this._currentWinSession == 15)
                {
                    this._achievementResolver.RoofLegend();
                }
                // The win ends the lose streak; it is reset before both values are saved.
                this._currentLoseSession = 0;
                PlayerPrefs.SetInt(CurrentLoseSession, this._currentLoseSession);
                PlayerPrefs.SetInt(CurrentWinSession, this._currentWinSession);
            }
            else if (this._userData.SelectedLevel == TutorialLastLevel)
            {
                // Tutorial branch: only passing exactly level TutorialLastLevel unlocks
                // FirstSteps. Lower tutorial levels change nothing, and no counter is saved.
                this._achievementResolver.FirstSteps();
            }
        }

        public void LevelFailedListener()
        {
            if (this.IsTutorialMode())
            {
                return;
            }
            // A failure ends the win streak, and both counters are saved straight away so a
            // restart keeps them.
            this._currentWinSession = 0;
            this._currentLoseSession++;
            PlayerPrefs.SetInt(CurrentLoseSession, this._currentLoseSession);
            PlayerPrefs.SetInt(CurrentWinSession, this._currentWinSession);
        }

        public void PlayerMovedListener()
        {
            if (this.IsTutorialMode())
            {
                return;
            }
            // All three movement achievements are called on every move. On Android each gets one
            // step, while the iOS resolver submits a percentage of the saved total.
            this._totalStepsNumber++;
            PlayerPrefs.SetInt(PlayerMovesNumber, this._totalStepsNumber);
            this._achievementResolver.Traveler();
            this._achievementResolver.Adventurer();
            this._achievementResolver.Nomad();
        }

        public void HintUsedListener()
        {
            if (this.IsTutorialMode())
            {
                return;
            }
            this._achievementResolver.HandInNeed();
        }

        /// <summary>
        /// Unlike the other listeners, this one is not skipped in tutorial levels.
        /// </summary>
        public void ShareListener()
        {
            this._achievementResolver.SocialBot();
        }

        /// <summary>
        /// Base for the platform back ends: the public methods are shared, and each subclass only
        /// supplies the ids and the Unlock, Reveal and Increment calls.
        /// </summary>
        private abstract class AchievementResolver
        {
            /// <summary>
            /// These ids are static, so every resolver instance shares them and holds whatever the
            /// most recently constructed subclass assigned. None is set until a subclass
            /// constructor runs.
            /// </summary>
            protected static string AchievementFirstSteps;

            protected static string AchievementVeniVidiVici;

            protected static string AchievementWise;

            protected static string AchievementBrainy;

            protected static string AchievementSmart;

            protected static string AchievementEnlightened;

            protected static string AchievementNeverBackDown;

            protected static string AchievementRoofChampion;

            protected static string AchievementRoofHero;

            protected static string AchievementRoofLegend;

            protected static string AchievementPerfectionist;

            protected static string AchievementHandInNeed;

            protected static string AchievementIllDoItMyWay;

            protected static string AchievementTraveler;

            protected static string AchievementAdventurer;

            protected static string AchievementNomad;

            protected static string AchievementSocialBot;

            public void FirstSteps()
            {
                this.Unlock(AchievementFirstSteps);
            }

            public void VeniVidiVici()
            {
                this.Unlock(AchievementVeniVidiVici);
            }

            public void Wise()
            {
                this.Unlock(AchievementWise);
            }

            public void Brainy()
            {
                this.Unlock(AchievementBrainy);
            }

            public void Smart()
            {
                this.Unlock(AchievementSmart);
            }

            public void Enlightened()
            {
                this.Unlock(AchievementEnlightened);
            }

            public void NeverBackDown()
            {
                this.Unlock(AchievementNeverBackDown);
            }

            public void RoofChampion()
            {
                this.Unlock(AchievementRoofChampion);
            }

            public void RoofHero()
            {
                this.Unlock(AchievementRoofHero);
            }

            public void RoofLegend()
            {
                this.Unlock(AchievementRoofLegend);
            }

            public void HandInNeed()
            {
                this.Unlock(AchievementHandInNeed);
            }

            public void RevealIllDoItMyWay()
            {
                this.Reveal(AchievementIllDoItMyWay);
            }

            public void IllDoItMyWay()
            {
                this.Unlock(AchievementIllDoItMyWay);
            }

            /// <summary>
            /// Virtual so a platform can report progress its own way; the default adds one step per
            /// move.
            /// </summary>
            public virtual void Traveler()
            {
                this.Increment(AchievementTraveler, 1f);
            }

            public virtual void Adventurer()
            {
                this.Increment(AchievementAdventurer, 1f);
            }

            public virtual void Nomad()
            {
                this.Increment(AchievementNomad, 1f);
            }

            public void SocialBot()
            {
                this.Unlock(AchievementSocialBot);
            }

            protected abstract void Unlock(string id);

            protected abstract void Reveal(string id);

            protected abstract void Increment(string id, float numsteps);
        }

        private class AndroidAchievementResolver : AchievementResolver
        {
            public AndroidAchievementResolver()
            {
                AchievementFirstSteps = "ACHIEVEMENT_ID_FIRST_STEPS";
                AchievementVeniVidiVici = "ACHIEVEMENT_ID_VENI_VIDI_VICI";
                AchievementWise = "ACHIEVEMENT_ID_WISE";
                AchievementBrainy = "ACHIEVEMENT_ID_BRAINY";
                AchievementSmart = "ACHIEVEMENT_ID_SMART";
                AchievementEnlightened = "ACHIEVEMENT_ID_ENLIGHTENED";
                AchievementNeverBackDown = "ACHIEVEMENT_ID_NEVER_BACK_DOWN";
                AchievementRoofChampion = "ACHIEVEMENT_ID_ROOF_CHAMPION";
                AchievementRoofHero = "ACHIEVEMENT_ID_ROOF_HERO";
                AchievementRoofLegend = "ACHIEVEMENT_ID_ROOF_LEGEND";
                AchievementHandInNeed = "ACHIEVEMENT_ID_HAND_IN_NEED";
                AchievementIllDoItMyWay = "ACHIEVEMENT_ID_ILL_DO_IT_MY_WAY";
                AchievementTraveler = "ACHIEVEMENT_ID_TRAVELER";
                AchievementAdventurer = "ACHIEVEMENT_ID_ADVENTURER";
                AchievementNomad = "ACHIEVEMENT_ID_NOMAD";
                AchievementSocialBot = "ACHIEVEMENT_ID_SOCIAL_BOT";
            }

            protected override void Unlock(string id)
            {
                Singleton<GooglePlayManager>.Instance.UnlockAchievementById(id);
            }

            protected override void Reveal(string id)
            {
                Singleton<GooglePlayManager>.Instance.RevealAchievementById(id);
            }

            protected override void Increment(string id, float numsteps)
            {
                // The cast truncates, so the base class's 1f becomes 1 step.
                Singleton<GooglePlayManager>.Instance.IncrementAchievementById(id, (int)numsteps);
            }
        }

        /// <summary>
        /// Game Center back end, which reports progress as a percentage and so needs the owning
        /// controller to read _totalStepsNumber.
        /// </summary>
        private class IosAchievementResolver : AchievementResolver
        {
            private readonly AchievementController _achievementController;

            public IosAchievementResolver(AchievementController achievementController)
            {
                this._achievementController = achievementController;
                AchievementFirstSteps = "com.example.roofbot.tutorial";
                AchievementVeniVidiVici = "com.example.roofbot.firsttry";
                AchievementBrainy = "com.example.roofbot.2pair";
                AchievementSmart = "com.example.roofbot.4pair";
                AchievementWise = "com.example.roofbot.6pair";
                AchievementEnlightened = "com.example.roofbot.8pair";
                AchievementNeverBackDown = "com.example.roofbot.10failed";
                AchievementRoofChampion = "com.example.roofbot.5in1";
                AchievementRoofHero = "com.example.roofbot.10in1";
                AchievementRoofLegend = "com.example.roofbot.15in1";
                AchievementHandInNeed = "com.example.roofbot.hint";
                AchievementIllDoItMyWay = "com.example.roofbot.alternate";
                AchievementTraveler = "com.example.roofbot.1000steps";
                AchievementAdventurer = "com.example.roofbot.2500steps";
                AchievementNomad = "com.example.roofbot.4000steps";
                AchievementSocialBot = "com.example.roofbot.share";
            }

            public override void Traveler()
            {
                // Percentage of 1000 moves: 250 moves gives 100 * 250 / 1000 = 25. Adventurer and
                // Nomad do the same with 2500 and 4000.
                this.Increment(AchievementTraveler, 100f * this._achievementController._totalStepsNumber / 1000f);
            }

            public override void Adventurer()
            {
                this.Increment(AchievementAdventurer, 100f * this._achievementController._totalStepsNumber / 2500f);
            }

            public override void Nomad()
            {
                this.Increment(AchievementNomad, 100f * this._achievementController._totalStepsNumber / 4000f);
            }

            protected override void Unlock(string id)
            {
                // An unlock is sent as 100 percent progress.
                GameCenterManager.SubmitAchievement(100f, id, true);
            }

            /// <summary>
            /// Empty, so RevealIllDoItMyWay sends nothing on iOS.
            /// </summary>
            protected override void Reveal(string id)
            {
            }

            protected override void Increment(string id, float numsteps)
            {
                GameCenterManager.SubmitAchievement(numsteps, id, true);
            }
        }
    }
}
