using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Assets.Scripts;
using GamePlayer;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// One run of the game through the player, in a fresh data folder (in the test process's own
    /// folder, which the run empties), with PlayerPrefs set beforehand as an earlier run would have
    /// left them.
    /// </summary>
    public class Run
    {
        public readonly string DataFolder;
        public readonly Game Game;

        public Run(Dictionary<string, int> prefs = null, Options options = null, Action<string> files = null)
        {
            options = options ?? new Options();
            string tests = Path.Combine(Path.GetTempPath(), "game-tests", Environment.ProcessId.ToString());
            if (Directory.Exists(tests))
            {
                Directory.Delete(tests, true);
            }
            DataFolder = options.DataFolder = Path.Combine(tests, Guid.NewGuid().ToString("N"));
            Engine.Reset(DataFolder);
            foreach (KeyValuePair<string, int> pref in prefs ?? new Dictionary<string, int>())
            {
                PlayerPrefs.SetInt(pref.Key, pref.Value);
            }
            PlayerPrefs.Save();
            files?.Invoke(DataFolder);
            Game = new Game(options);
        }

        /// <summary>
        /// A run that has played the intro video and stands in IntroScene.
        /// </summary>
        public static Run Intro(Dictionary<string, int> prefs = null, Options options = null)
        {
            Run run = new Run(prefs, options);
            run.Do("wait 4");
            Assert.Equal("IntroScene", Engine.ActiveScene);
            return run;
        }

        /// <summary>
        /// A run that has pressed play and stands in GameScene, at the given level of the main map
        /// with the tutorial passed (or the tutorial itself for level -1); an offered Christmas popup,
        /// which covers play, is closed first.
        /// </summary>
        public static Run Level(int level, Dictionary<string, int> prefs = null, Options options = null)
        {
            prefs = prefs ?? new Dictionary<string, int>();
            if (level >= 0)
            {
                prefs["isIntroLevelPassed"] = 1;
                prefs["currentLevel"] = level;
                prefs["lastLevel"] = Math.Max(level, prefs.GetValueOrDefault("lastLevel"));
            }
            Run run = Intro(prefs, options);
            if (Shown("ChristmasPopup"))
            {
                run.Do("click ChristmasCloseButton");
            }
            run.Do("click PlayButton", "wait 5");
            Assert.Equal("GameScene", Engine.ActiveScene);
            return run;
        }

        /// <summary>
        /// A run that stands in GameScene at the given Christmas level (counted from 0), the pack
        /// bought and its new-mechanics popups seen unless the prefs say otherwise.
        /// </summary>
        public static Run Christmas(int level, Dictionary<string, int> prefs = null, Options options = null)
        {
            prefs = prefs ?? new Dictionary<string, int>();
            foreach (string key in new[] { UserData.IsPremiumKey, UserData.ShowMechanics1PopupKey, UserData.ShowMechanics2PopupKey })
            {
                prefs.TryAdd(key, 1);
            }
            prefs[UserData.IsChristmasMapKey] = 1;
            prefs[UserData.IsChristmasPopupShownKey] = 1;
            prefs["currentChristmasLevel"] = level;
            prefs["lastChristmasLevel"] = level;
            return Level(0, prefs, options);
        }

        public Run Do(params string[] commands)
        {
            foreach (string command in commands)
            {
                Game.Do(command);
            }
            return this;
        }

        /// <summary>
        /// Swipes each direction in turn, letting each move finish.
        /// </summary>
        public Run Swipe(params string[] directions)
        {
            foreach (string direction in directions)
            {
                Do("swipe " + direction, "wait 1");
            }
            return this;
        }

        public static Dictionary<string, int> Prefs(params (string Key, int Value)[] prefs)
        {
            return prefs.ToDictionary(p => p.Key, p => p.Value);
        }

        public static GameObject Obj(string name)
        {
            return Engine.Objects.First(o => o.name == name);
        }

        public static T Find<T>() where T : UnityEngine.Object
        {
            return UnityEngine.Object.FindObjectOfType<T>();
        }

        public static UserData User
        {
            get { return Find<UserData>(); }
        }

        /// <summary>
        /// The handlers of an event of type (a static one when target is null).
        /// </summary>
        public static Delegate Handlers(Type type, string name, object target = null)
        {
            BindingFlags flags = BindingFlags.NonPublic | (target == null ? BindingFlags.Static : BindingFlags.Instance);
            return (Delegate)type.GetField(name, flags).GetValue(target);
        }

        public static bool Shown(string name)
        {
            return Engine.Objects.Any(o => o.name == name && o.activeInHierarchy);
        }
    }
}
