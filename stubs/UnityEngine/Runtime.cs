// Stand-in for Unity's runtime services (UnityEngine): Time, Application, Debug, Input, Screen, SystemInfo, QualitySettings, RenderSettings, GUI.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time => (float)Engine._time;
        /// <summary>
        /// Follows the engine's simulated clock here, whereas in Unity it is real elapsed time.
        /// </summary>
        public static float realtimeSinceStartup => (float)Engine._time;
    }

    public static class Application
    {
        private static string _dataPath;

        public static int targetFrameRate { get; set; } = -1;

        public static string persistentDataPath
        {
            get
            {
                if (_dataPath == null)
                {
                    // A Data folder beside the program, created on first read. Unity uses a
                    // per-application folder chosen by the platform.
                    _dataPath = Path.Combine(AppContext.BaseDirectory, "Data");
                    Directory.CreateDirectory(_dataPath);
                }
                return _dataPath;
            }
            internal set => _dataPath = value;
        }

        public static void OpenURL(string url)
        {
            // Only records and prints the URL, whereas Unity asks the system to open it.
            Engine.OpenedUrls.Add(url);
            Console.Out.WriteLine("Application.OpenURL: " + url);
        }

        public static void Quit()
        {
            // Only sets a flag, whereas Unity closes the player.
            Engine.Quitted = true;
            Console.Out.WriteLine("Application.Quit");
        }
    }

    public static class Debug
    {
        public static bool isDebugBuild { get; set; }

        public static void Log(object message) => Console.Out.WriteLine(message);
        public static void LogWarning(object message) => Console.Out.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.Out.WriteLine("Error: " + message);
        public static void LogException(Exception exception) => Console.Out.WriteLine("Exception: " + exception);
    }

    public enum KeyCode
    {
        None = 0,
        Escape = 27
    }

    public static class Input
    {
        private static bool _held;
        private static bool _downPending;
        private static bool _upPending;
        private static bool _down;
        private static bool _up;
        private static KeyCode _keyPending;
        private static KeyCode _key;

        public static Vector3 mousePosition { get; private set; }

        public static bool GetMouseButtonDown(int button) => button == 0 && _down;
        public static bool GetMouseButtonUp(int button) => button == 0 && _up;
        public static bool GetKeyDown(KeyCode key) => key != KeyCode.None && _key == key;

        internal static void Set(bool down, Vector3 position)
        {
            mousePosition = position;
            if (down && !_held)
            {
                _downPending = true;
            }
            else if (!down && _held)
            {
                _upPending = true;
            }
            _held = down;
        }

        internal static void Press(KeyCode key) => _keyPending = key;

        internal static void BeginFrame()
        {
            _down = _downPending;
            _up = _upPending;
            _key = _keyPending;
            _downPending = _upPending = false;
            _keyPending = KeyCode.None;
        }

        internal static void EndFrame()
        {
            _down = _up = false;
            _key = KeyCode.None;
        }

        internal static void Clear()
        {
            _held = _downPending = _upPending = false;
            _keyPending = KeyCode.None;
            mousePosition = Vector3.zero;
            EndFrame();
        }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1080;
        public static int height { get; set; } = 1920;
    }

    public static class SystemInfo
    {
        public static bool supports2DArrayTextures => true;
        public static bool supports3DTextures => true;

        // A stable id per data folder, as one device keeps its id across runs.
        public static string deviceUniqueIdentifier
        {
            get
            {
                string path = Path.Combine(Application.persistentDataPath, "DeviceId.txt");
                if (!File.Exists(path))
                {
                    File.WriteAllText(path, Guid.NewGuid().ToString("N"));
                }
                return File.ReadAllText(path).Trim();
            }
        }
    }

    public static class QualitySettings
    {
        private static int _level = 0;

        static QualitySettings()
        {
            Engine.OnReset(() => _level = 0);
        }

        public static int GetQualityLevel() => _level;

        public static void SetQualityLevel(int index, bool applyExpensiveChanges) => _level = index;
    }

    public static class RenderSettings
    {
        static RenderSettings()
        {
            Engine.OnReset(() => ambientLight = default);
        }

        public static Color ambientLight { get; set; }
    }

    public enum TextAnchor
    {
        UpperLeft
    }

    public class GUIStyleState
    {
        public Color textColor;
    }

    public class GUIStyle
    {
        public TextAnchor alignment;
        public int fontSize;
        public GUIStyleState normal = new GUIStyleState();
    }

    public static class GUI
    {
        public static string LastLabel { get; private set; }
        public static GUIStyle LastStyle { get; private set; }

        static GUI()
        {
            Engine.OnReset(() =>
            {
                LastLabel = null;
                LastStyle = null;
            });
        }

        public static void Label(Rect position, string text, GUIStyle style)
        {
            // Only records the text and style, whereas Unity draws the label.
            LastLabel = text;
            LastStyle = style;
        }
    }
}
