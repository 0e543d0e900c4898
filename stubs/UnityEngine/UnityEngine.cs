// Stand-in for the Unity engine (UnityEngine): log, time, application, screen, input, keyboard, GUI, Android bridge.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }

    /// The console stands for Unity's log window; it goes to standard error, apart from what the screen shows.
    public static class Debug
    {
        public static void Log(object message) { Console.Error.WriteLine(message); }
        public static void Log(object message, Object context) { Console.Error.WriteLine(message); }
        public static void LogWarning(object message) { Console.Error.WriteLine(message); }
        public static void LogWarning(object message, Object context) { Console.Error.WriteLine(message); }
        public static void LogError(object message) { Console.Error.WriteLine(message); }
        public static void LogError(object message, Object context) { Console.Error.WriteLine(message); }
        public static void LogException(Exception exception) { Console.Error.WriteLine(exception); }
        public static void LogException(Exception exception, Object context) { Console.Error.WriteLine(exception); }
    }

    /// Advanced by Engine.Step. realtimeSinceStartup adds up the unscaled steps, so runs can be replayed.
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float realtimeSinceStartup { get; internal set; }
        public static int frameCount { get; internal set; }
        /// Scales time and deltaTime (and so WaitForSeconds, Invoke and Destroy delays).
        public static float timeScale { get; set; } = 1f;
    }

    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }

    public static class Application
    {
        /// Done at the end of the frame: the scene's objects go, except DontDestroyOnLoad ones, then Engine.SceneBuilder builds it.
        public static void LoadLevel(string name) { Engine.QueueLoad(name, false); }
        public static void LoadLevel(int index) { Engine.QueueLoad(index >= 0 && index < Engine.Scenes.Count ? Engine.Scenes[index] : null, false); }
        /// Adds the scene's objects to the current ones at the end of the frame.
        public static void LoadLevelAdditive(string name) { Engine.QueueLoad(name, true); }
        public static int loadedLevel { get; internal set; } = -1;
        public static string loadedLevelName { get; internal set; } = "";
        public static bool isLoadingLevel { get { return Engine.loads.Count > 0; } }

        /// $SANJUAN_DATA, else the folder "data" in the current directory; created if missing.
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("SANJUAN_DATA");
                path = Path.GetFullPath(string.IsNullOrEmpty(path) ? Path.Combine(Directory.GetCurrentDirectory(), "data") : path);
                Directory.CreateDirectory(path);
                return path;
            }
        }
        /// The program's folder.
        public static string dataPath { get { return AppContext.BaseDirectory.TrimEnd('/', '\\'); } }
        public static void OpenURL(string url) { Console.WriteLine("OpenURL: " + url); }
        /// Sets Engine.QuitRequested; the host ends the program.
        public static void Quit() { Engine.QuitRequested = true; }
        public static bool isEditor { get { return false; } }
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        public static bool runInBackground { get; set; }
        public static int targetFrameRate { get; set; } = -1;
    }

    /// A phone held sideways: small enough for PlatformHelper.isSmallPhoneScreen (480 / 240 dpi = 2 inches high).
    /// The host may change it with Engine.SetScreen.
    public static class Screen
    {
        public static int width { get; internal set; } = 800;
        public static int height { get; internal set; } = 480;
        public static float dpi { get; internal set; } = 240f;
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    /// Made by the host (object initializer) and passed to Engine.SetInput. Positions are pixels from the bottom left.
    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public int tapCount { get; set; }
        public TouchPhase phase { get; set; }
    }

    public enum KeyCode { None = 0, Escape = 27, T = 116 }

    /// What the host passed to Engine.SetInput / Engine.SetMouse for the current frame.
    public static class Input
    {
        internal static Touch[] m_touches = new Touch[0];
        internal static HashSet<KeyCode> down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        internal static Vector3 m_mouse;
        internal static bool mouseHeld, mousePrev;

        public static int touchCount { get { return m_touches.Length; } }
        public static Touch GetTouch(int index) { return m_touches[index]; }
        public static Touch[] touches { get { return (Touch[])m_touches.Clone(); } }
        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }
        public static Vector3 mousePosition { get { return m_mouse; } }
        public static bool GetMouseButton(int button) { return button == 0 && mouseHeld; }
        public static bool GetMouseButtonDown(int button) { return button == 0 && mouseHeld && !mousePrev; }
        public static bool GetMouseButtonUp(int button) { return button == 0 && !mouseHeld && mousePrev; }
    }

    public enum TouchScreenKeyboardType { Default }

    /// The host finds the open keyboard in Engine.Keyboard; it types by setting text, then sets done (or wasCanceled)
    /// and active = false, as the phone's keyboard does when it closes.
    public class TouchScreenKeyboard
    {
        public string text { get; set; }
        public bool active { get; set; }
        public bool done { get; set; }
        public bool wasCanceled { get; set; }

        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType = TouchScreenKeyboardType.Default,
            bool autocorrection = true, bool multiline = false, bool secure = false, bool alert = false, string textPlaceholder = "")
        {
            var k = new TouchScreenKeyboard { text = text ?? "", active = true };
            Engine.Keyboard = k;
            return k;
        }
    }

    /// Immediate-mode GUI: draws nothing, buttons are never pressed.
    public static class GUI
    {
        public static Color color { get; set; } = Color.white;
        public static GUISkin skin { get; } = new GUISkin();
        public static bool Button(Rect position, string text) { return false; }
        public static void Box(Rect position, string text) { }
        public static void Box(Rect position, string text, GUIStyle style) { }
        public static void Label(Rect position, string text) { }
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect) { return scrollPosition; }
        public static void EndScrollView() { }
    }

    public class GUISkin : ScriptableObject
    {
        public GUIStyle box { get; set; } = new GUIStyle();
    }

    public class GUIContent
    {
        public string text;
        public GUIContent() { text = ""; }
        public GUIContent(string text) { this.text = text; }
    }

    /// Text is measured as a fixed-width font: 7 pixels a character, 16 pixels a line.
    public class GUIStyle
    {
        public GUIStyle() { }
        public GUIStyle(GUIStyle other) { alignment = other.alignment; font = other.font; }
        public TextAnchor alignment { get; set; }
        public Font font { get; set; }
        public float lineHeight { get { return 16f; } }
        public Vector2 CalcSize(GUIContent content)
        {
            string[] lines = (content?.text ?? "").Split('\n');
            int longest = 0;
            foreach (string l in lines) longest = Math.Max(longest, l.Length);
            return new Vector2(longest * 7f, lines.Length * lineHeight);
        }
    }

    /// Only java/util/Locale.getDefault() answers (getLanguage, getCountry, toString), from this machine's culture;
    /// every other call does nothing and returns the default value.
    public class AndroidJavaObject : IDisposable
    {
        private readonly string className;
        private CultureInfo locale;

        public AndroidJavaObject(string className, params object[] args) { this.className = (className ?? "").Replace('.', '/'); }

        public T CallStatic<T>(string methodName, params object[] args)
        {
            if (className == "java/util/Locale" && methodName == "getDefault" && typeof(T) == typeof(AndroidJavaObject))
                return (T)(object)new AndroidJavaObject(className) { locale = CultureInfo.CurrentCulture };
            return default(T);
        }
        public void CallStatic(string methodName, params object[] args) { }

        public T Call<T>(string methodName, params object[] args)
        {
            if (locale == null || typeof(T) != typeof(string)) return default(T);
            string lang = locale.Name == "" ? "en" : locale.TwoLetterISOLanguageName, country = "";
            try { if (!locale.IsNeutralCulture && locale.Name != "") country = new RegionInfo(locale.Name).TwoLetterISORegionName; }
            catch (ArgumentException) { }
            string res = methodName == "getLanguage" ? lang : methodName == "getCountry" ? country
                       : methodName == "toString" ? (country == "" ? lang : lang + "_" + country) : null;
            return (T)(object)res;
        }
        public void Call(string methodName, params object[] args) { }
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}

namespace UnityEngine.SocialPlatforms
{
    /// Only so that "using UnityEngine.SocialPlatforms;" compiles; nothing in it is used.
    public interface ISocialPlatform { }
}
