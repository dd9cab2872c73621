// Stand-in for the Unity engine (see README.md): the player's application, screen, preferences and
// input. The screen is a fixed 1920x1080; preferences live in memory; input is what the program
// that plays the player's part simulates (Input.SimulateKeyDown and the like).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class Application
    {
        public static bool isEditor => false;
        public static bool isPlaying => true;

        public static string productName { get; } = Assembly.GetEntryAssembly()?.GetName().Name ?? "Talmero";
        public static string companyName => "DefaultCompany";
        public static string version => Assembly.GetEntryAssembly()?.GetName().Version?.ToString(3) ?? "0.1";

        /// <summary>
        /// The player's data folder beside its program, and its streaming assets inside it.
        /// </summary>
        public static string dataPath => System.IO.Path.Combine(AppContext.BaseDirectory, productName + "_Data").Replace('\\', '/');
        public static string streamingAssetsPath => dataPath + "/StreamingAssets";

        /// <summary>
        /// Where the program keeps its files, as the Linux player does: the user's config folder
        /// (XDG_CONFIG_HOME, else ~/.config), then unity3d, company and product.
        /// </summary>
        public static string persistentDataPath => System.IO.Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify), "unity3d", companyName, productName);

        public static SystemLanguage systemLanguage => System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName switch
        {
            "ko" => SystemLanguage.Korean,
            "ja" => SystemLanguage.Japanese,
            "zh" => SystemLanguage.Chinese,
            "en" => SystemLanguage.English,
            _ => SystemLanguage.Unknown,
        };

        private static readonly System.Threading.CancellationTokenSource _exit = new System.Threading.CancellationTokenSource();

        /// <summary>
        /// Cancelled when the application quits.
        /// </summary>
        public static System.Threading.CancellationToken exitCancellationToken => _exit.Token;

        /// <summary>
        /// The stand-in's log does not follow the setting, so it is not kept.
        /// </summary>
        public static void SetStackTraceLogType(LogType logType, StackTraceLogType stackTraceType) { }

        /// <summary>
        /// No browser here: the address is written to the log.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);

        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }

        /// <summary>
        /// Asked when the application is about to quit; a handler returning false cancels it.
        /// </summary>
        public static event Func<bool> wantsToQuit;

        public static event Action quitting;

        /// <summary>
        /// Stand-in only: true once Quit went through (wantsToQuit allowed it). The program that
        /// plays the player's part stops its frame loop then.
        /// </summary>
        public static bool isQuitting { get; private set; }

        /// <summary>
        /// Asks every wantsToQuit handler; if none refuses, raises quitting, sends
        /// OnApplicationQuit to the behaviours and sets isQuitting.
        /// </summary>
        public static void Quit()
        {
            if (isQuitting) return;
            if (wantsToQuit != null)
            {
                foreach (Func<bool> handler in wantsToQuit.GetInvocationList())
                {
                    bool allowed = true;
                    try
                    {
                        allowed = handler();
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                    if (!allowed) return;
                }
            }
            isQuitting = true;
            FrameLoop.Run(() => quitting?.Invoke());
            Lifecycle.Broadcast("OnApplicationQuit");
            _exit.Cancel();
        }
    }

    public enum SystemLanguage
    {
        Chinese = 6,
        English = 10,
        Japanese = 22,
        Korean = 23,
        ChineseSimplified = 40,
        ChineseTraditional = 41,
        Unknown = 42,
    }

    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4,
    }

    public enum StackTraceLogType
    {
        None = 0,
        ScriptOnly = 1,
        Full = 2,
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
    }

    public enum FullScreenMode
    {
        ExclusiveFullScreen = 0,
        FullScreenWindow = 1,
        MaximizedWindow = 2,
        Windowed = 3,
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }

        public override string ToString() => $"{width} x {height}";
    }

    /// <summary>
    /// A 1920x1080 monitor; SetResolution changes the window's size and mode.
    /// </summary>
    public static class Screen
    {
        private static FullScreenMode _mode = FullScreenMode.Windowed;

        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;

        public static Resolution currentResolution => new Resolution { width = 1920, height = 1080 };

        public static bool fullScreen => _mode != FullScreenMode.Windowed;

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            Screen.width = width;
            Screen.height = height;
            _mode = fullscreenMode;
        }

        public static void SetResolution(int width, int height, bool fullscreen)
            => SetResolution(width, height, fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed);
    }

    /// <summary>
    /// Preferences, kept in memory for the run.
    /// </summary>
    public static class PlayerPrefs
    {
        private static readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public static void SetInt(string key, int value) { lock (_values) _values[key] = value; }
        public static int GetInt(string key, int defaultValue = 0)
        {
            lock (_values) return _values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        }

        public static void Save() { }
    }

    public enum IMECompositionMode
    {
        Auto = 0,
        On = 1,
        Off = 2,
    }

    /// <summary>
    /// Keys and mouse buttons held, pressed (down) and released (up) this frame, the mouse
    /// position and the scroll of this frame. The program that plays the player's part simulates
    /// them with the Simulate* members; they take effect at the next frame, one change per key per
    /// frame, so a press and release given together read as held for one frame.
    /// </summary>
    public static class Input
    {
        private static readonly object _lock = new object();
        private static readonly List<(KeyCode key, bool down)> _pending = new List<(KeyCode, bool)>();
        private static readonly HashSet<KeyCode> _held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> _down = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> _up = new HashSet<KeyCode>();
        private static Vector3 _pendingMousePosition;
        private static Vector2 _pendingScroll;

        public static Vector3 mousePosition { get; private set; }
        public static Vector2 mouseScrollDelta { get; private set; }
        public static IMECompositionMode imeCompositionMode { get; set; } = IMECompositionMode.Auto;

        public static bool GetKey(KeyCode key) { lock (_lock) return _held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { lock (_lock) return _down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { lock (_lock) return _up.Contains(key); }

        /// <summary>
        /// Button 0 is the left button, 1 the right, 2 the middle (KeyCode.Mouse0 + button).
        /// </summary>
        public static bool GetMouseButton(int button) => GetKey(MouseKey(button));
        public static bool GetMouseButtonDown(int button) => GetKeyDown(MouseKey(button));
        public static bool GetMouseButtonUp(int button) => GetKeyUp(MouseKey(button));

        private static KeyCode MouseKey(int button)
        {
            if (button < 0 || button > 6) throw new ArgumentException("Invalid mouse button index.");
            return KeyCode.Mouse0 + button;
        }

        /// <summary>
        /// Stand-in only: the key (or mouse button, KeyCode.Mouse0..Mouse6) goes down at the next
        /// frame and stays held until SimulateKeyUp.
        /// </summary>
        public static void SimulateKeyDown(KeyCode key) { lock (_lock) _pending.Add((key, true)); }

        /// <summary>
        /// Stand-in only: the key (or mouse button) is released at the next frame, or the frame
        /// after its press if both were given for the same frame.
        /// </summary>
        public static void SimulateKeyUp(KeyCode key) { lock (_lock) _pending.Add((key, false)); }

        /// <summary>
        /// Stand-in only: the mouse is at this screen position (pixels from the bottom-left) from
        /// the next frame on.
        /// </summary>
        public static void SimulateMousePosition(Vector2 position) { lock (_lock) _pendingMousePosition = position; }

        /// <summary>
        /// Stand-in only: the wheel turns by this much in the next frame (y up is away from the
        /// user).
        /// </summary>
        public static void SimulateScroll(Vector2 delta) { lock (_lock) _pendingScroll += delta; }

        /// <summary>
        /// At the start of a frame: the simulated changes take effect.
        /// </summary>
        internal static void Advance()
        {
            lock (_lock)
            {
                _down.Clear();
                _up.Clear();
                mousePosition = _pendingMousePosition;
                mouseScrollDelta = _pendingScroll;
                _pendingScroll = Vector2.zero;
                if (_pending.Count == 0) return;

                var changed = new HashSet<KeyCode>();
                var later = new List<(KeyCode, bool)>();
                foreach (var (key, down) in _pending)
                {
                    if (changed.Contains(key))
                    {
                        later.Add((key, down));
                        continue;
                    }
                    if (down && _held.Add(key))
                    {
                        _down.Add(key);
                        changed.Add(key);
                    }
                    else if (!down && _held.Remove(key))
                    {
                        _up.Add(key);
                        changed.Add(key);
                    }
                }
                _pending.Clear();
                _pending.AddRange(later);
            }
        }
    }

    /// <summary>
    /// Key codes, with the engine's values (printable keys are their ASCII codes).
    /// </summary>
    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Clear = 12,
        Return = 13,
        Pause = 19,
        Escape = 27,
        Space = 32,
        Exclaim = 33,
        DoubleQuote = 34,
        Hash = 35,
        Dollar = 36,
        Percent = 37,
        Ampersand = 38,
        Quote = 39,
        LeftParen = 40,
        RightParen = 41,
        Asterisk = 42,
        Plus = 43,
        Comma = 44,
        Minus = 45,
        Period = 46,
        Slash = 47,
        Alpha0 = 48,
        Alpha1 = 49,
        Alpha2 = 50,
        Alpha3 = 51,
        Alpha4 = 52,
        Alpha5 = 53,
        Alpha6 = 54,
        Alpha7 = 55,
        Alpha8 = 56,
        Alpha9 = 57,
        Colon = 58,
        Semicolon = 59,
        Less = 60,
        Equals = 61,
        Greater = 62,
        Question = 63,
        At = 64,
        LeftBracket = 91,
        Backslash = 92,
        RightBracket = 93,
        Caret = 94,
        Underscore = 95,
        BackQuote = 96,
        A = 97,
        B = 98,
        C = 99,
        D = 100,
        E = 101,
        F = 102,
        G = 103,
        H = 104,
        I = 105,
        J = 106,
        K = 107,
        L = 108,
        M = 109,
        N = 110,
        O = 111,
        P = 112,
        Q = 113,
        R = 114,
        S = 115,
        T = 116,
        U = 117,
        V = 118,
        W = 119,
        X = 120,
        Y = 121,
        Z = 122,
        LeftCurlyBracket = 123,
        Pipe = 124,
        RightCurlyBracket = 125,
        Tilde = 126,
        Delete = 127,
        Keypad0 = 256,
        Keypad1 = 257,
        Keypad2 = 258,
        Keypad3 = 259,
        Keypad4 = 260,
        Keypad5 = 261,
        Keypad6 = 262,
        Keypad7 = 263,
        Keypad8 = 264,
        Keypad9 = 265,
        KeypadPeriod = 266,
        KeypadDivide = 267,
        KeypadMultiply = 268,
        KeypadMinus = 269,
        KeypadPlus = 270,
        KeypadEnter = 271,
        KeypadEquals = 272,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        Insert = 277,
        Home = 278,
        End = 279,
        PageUp = 280,
        PageDown = 281,
        F1 = 282,
        F2 = 283,
        F3 = 284,
        F4 = 285,
        F5 = 286,
        F6 = 287,
        F7 = 288,
        F8 = 289,
        F9 = 290,
        F10 = 291,
        F11 = 292,
        F12 = 293,
        F13 = 294,
        F14 = 295,
        F15 = 296,
        Numlock = 300,
        CapsLock = 301,
        ScrollLock = 302,
        RightShift = 303,
        LeftShift = 304,
        RightControl = 305,
        LeftControl = 306,
        RightAlt = 307,
        LeftAlt = 308,
        RightCommand = 309,
        LeftCommand = 310,
        LeftWindows = 311,
        RightWindows = 312,
        AltGr = 313,
        Help = 315,
        Print = 316,
        SysReq = 317,
        Break = 318,
        Menu = 319,
        Mouse0 = 323,
        Mouse1 = 324,
        Mouse2 = 325,
        Mouse3 = 326,
        Mouse4 = 327,
        Mouse5 = 328,
        Mouse6 = 329,
    }

    public enum TextAnchor
    {
        UpperLeft = 0,
        UpperCenter = 1,
        UpperRight = 2,
        MiddleLeft = 3,
        MiddleCenter = 4,
        MiddleRight = 5,
        LowerLeft = 6,
        LowerCenter = 7,
        LowerRight = 8,
    }

    public class GUIStyleState
    {
        public Color textColor { get; set; } = Color.black;
    }

    public class GUIStyle
    {
        public TextAnchor alignment { get; set; }
        public int fontSize { get; set; }
        public GUIStyleState normal { get; set; } = new GUIStyleState();
    }

    /// <summary>
    /// The immediate-mode GUI. Nothing is drawn and no button is ever clicked.
    /// </summary>
    public static class GUI
    {
        public static void Label(Rect position, string text, GUIStyle style) { }
        public static bool Button(Rect position, string text) => false;
    }

    /// <summary>
    /// Work that completes later: isDone turns true when it has finished.
    /// </summary>
    public class AsyncOperation
    {
        private volatile bool _done;

        internal AsyncOperation() { }

        public bool isDone => _done;
        public virtual float progress => _done ? 1f : 0f;

        internal void Complete() => _done = true;
    }
}

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// The scenes. The stand-in builds none: loading completes at once and changes nothing.
    /// </summary>
    public static class SceneManager
    {
        public static int sceneCountInBuildSettings => 0;

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            var op = new AsyncOperation();
            op.Complete();
            return op;
        }
    }

    public static class SceneUtility
    {
        public static string GetScenePathByBuildIndex(int buildIndex) => string.Empty;
    }
}
