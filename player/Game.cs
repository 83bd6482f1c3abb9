// Stands in for the Unity player: loads the first scene, runs frames on simulated time and hands
// in the input that a player's commands describe.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace GamePlayer
{
    /// <summary>
    /// Settings that Program fills from the command line; the Game constructor hands them to the
    /// engine and to the controllers it configures, and Scenes.Register keeps them so the video
    /// scene can read Demo when that scene is built.
    /// </summary>
    public class Options
    {
        /// <summary>
        /// Evaluated when the Options object is created, so the default folder is "data" under
        /// whatever the working directory is at that moment.
        /// </summary>
        public string DataFolder = Path.Combine(Environment.CurrentDirectory, "data");
        public bool Debug;
        public bool Demo;
        public int FrameRate;
        /// <summary>
        /// Stays -1 unless --notification is given; the value is passed unchanged to
        /// AndroidNotificationManager.LaunchNotificationId.
        /// </summary>
        public int NotificationId = -1;
        public bool NoSignIn;
    }

    public class Game
    {
        private const float SwipeLength = 200f;

        /// <summary>
        /// Scenes.Register must run before LoadFirstScene, because loading looks up the VideoScene
        /// builder by name and that builder is only registered there.
        /// </summary>
        public Game(Options options)
        {
            Engine.Reset(options.DataFolder);
            UnityEngine.Debug.isDebugBuild = options.Debug;
            Engine.DeviceFrameRate = options.FrameRate;
            AndroidNotificationManager.LaunchNotificationId = options.NotificationId;
            GooglePlayConnection.PlayerCancels = options.NoSignIn;
            Scenes.Register(options);
            Engine.LoadFirstScene("VideoScene");
        }

        /// <summary>
        /// Runs one command line; false when the game has ended.
        /// </summary>
        public bool Do(string line)
        {
            // The command is split at the first run of spaces only, so "click Play Button" gives
            // the command "click" and the argument "Play Button", which lets names contain spaces.
            string[] words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            // A blank line runs no frame and only reports whether the game is still running.
            if (words.Length == 0)
            {
                return !Engine.Quitted;
            }
            // Trimming removes stray spaces left after a doubled separator; a command given
            // without an argument gets an empty string.
            string argument = words.Length > 1 ? words[1].Trim() : string.Empty;
            switch (words[0])
            {
                case "swipe":
                    Swipe(argument);
                    break;
                case "back":
                    Engine.PressKey(KeyCode.Escape);
                    Engine.Frame();
                    break;
                case "click":
                    Click(argument);
                    break;
                case "toggle":
                    // A toggle that is missing or inactive is skipped without a message, but a
                    // frame still runs.
                    Toggle toggle = Find<Toggle>(argument);
                    if (toggle != null)
                    {
                        toggle.isOn = !toggle.isOn;
                    }
                    Engine.Frame();
                    break;
                case "wait":
                    // Parsing uses the invariant culture, so "0.5" works under any locale; a bad
                    // or missing number throws FormatException out of Do.
                    Engine.Run(float.Parse(argument, CultureInfo.InvariantCulture));
                    break;
                case "pause":
                    // Pause and resume run no frame, so their effect shows only on the next
                    // command that advances time.
                    Engine.SetPaused(true);
                    break;
                case "resume":
                    Engine.SetPaused(false);
                    break;
                case "look":
                    Look();
                    break;
                case "quit":
                    // Quit stops the loop without checking Engine.Quitted.
                    return false;
                default:
                    Console.WriteLine("unknown command: " + words[0]);
                    break;
            }
            return !Engine.Quitted;
        }

        private void Swipe(string direction)
        {
            // A swipe starts at the screen centre and moves 200 pixels; on a 1080×1920 screen,
            // "left" goes from (540, 960) to (340, 960), and "up" raises y.
            Vector3 start = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
            Vector3 move;
            switch (direction)
            {
                case "left":
                    move = new Vector3(-SwipeLength, 0f, 0f);
                    break;
                case "right":
                    move = new Vector3(SwipeLength, 0f, 0f);
                    break;
                case "up":
                    move = new Vector3(0f, SwipeLength, 0f);
                    break;
                case "down":
                    move = new Vector3(0f, -SwipeLength, 0f);
                    break;
                default:
                    Console.WriteLine("swipe left|right|up|down");
                    return;
            }
            // Press, drag and release each get their own frame, so input code sees the pointer go
            // down, move while held, then lift.
            Engine.SetMouse(true, start);
            Engine.Frame();
            Engine.SetMouse(true, start + move);
            Engine.Frame();
            Engine.SetMouse(false, start + move);
            Engine.Frame();
        }

        private void Click(string name)
        {
            Button button = Find<Button>(name);
            // A frame runs whether or not the click happened, so time moves the same way on a
            // failed click.
            if (button == null)
            {
                Console.WriteLine("no button " + name);
            }
            else if (Covered(button.gameObject))
            {
                Console.WriteLine("covered " + name);
            }
            else
            {
                button.Click();
            }
            Engine.Frame();
        }

        /// <summary>
        /// As Unity's event system: the tap goes to the topmost object that takes taps, and a shown
        /// full-screen image (stretched over its parent) drawn after the button covers it. Canvases
        /// draw by sorting order, then in hierarchy order; within one, later in the hierarchy is on top.
        /// </summary>
        private static bool Covered(GameObject button)
        {
            // Roots are ordered by their Canvas sortingOrder, with roots that have no Canvas
            // counting as 0. OrderBy is stable, so roots with equal orders keep their order in
            // Engine.Objects. Each root is then flattened depth-first, inactive children included,
            // into one drawing order.
            List<GameObject> drawn = Engine.Objects.Where(o => o.transform.parent == null)
                .OrderBy(o => o.GetComponent<Canvas>()?.sortingOrder ?? 0)
                .SelectMany(o => o.GetComponentsInChildren<Transform>(true).Select(t => t.gameObject)).ToList();
            // Only objects after the button can cover it. If the button were not in the list,
            // IndexOf would give -1 and every object would be checked.
            return drawn.Skip(drawn.IndexOf(button) + 1).Any(o => o.activeInHierarchy && o.GetComponent<Image>() != null
                && o.transform is RectTransform rect && rect.anchorMin.Equals(Vector2.zero) && rect.anchorMax.Equals(Vector2.one));
        }

        private static T Find<T>(string name) where T : Component
        {
            // Returns the first active object with that name that has a T, in Engine.Objects
            // order. Inactive objects, such as those under hidden groups, are never matched, and
            // among duplicate names the first one wins.
            return Engine.Objects
                .Where(o => o.name == name && o.activeInHierarchy)
                .Select(o => o.GetComponent<T>())
                .FirstOrDefault(c => c != null);
        }

        private static void Look()
        {
            Console.WriteLine("scene " + Engine.ActiveScene);
            foreach (GameObject o in Engine.Objects.Where(o => o.activeInHierarchy))
            {
                Vector3 p = o.transform.position;
                Text text = o.GetComponent<Text>();
                // An object named Title at (1.5, 2, 0) whose Text reads Hi prints as: Title (1.5,
                // 2, 0) "Hi". Objects without Text print only their name and position.
                Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0} ({1:0.##}, {2:0.##}, {3:0.##}){4}",
                    o.name, p.x, p.y, p.z, text != null ? " \"" + text.text + "\"" : string.Empty));
            }
        }
    }
}
