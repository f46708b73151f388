// Stand-in for the Unity engine (UnityEngine): attributes, Debug, Time, Input, Screen, Application,
// PlayerPrefs, Resources and assets.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    /// <summary>
    /// The bounds are dropped, whereas Unity's RangeAttribute keeps them in its min and max fields.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)] public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute { public Type m_Type0; public RequireComponent(Type t) { m_Type0 = t; } }
    public enum RuntimeInitializeLoadType { SubsystemRegistration }
    [AttributeUsage(AttributeTargets.Method)]
    public class RuntimeInitializeOnLoadMethodAttribute : Attribute { public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType t) { } }

    public static class Debug
    {
        public static void Log(object message) => Engine.Print(message?.ToString() ?? "Null");
        public static void LogWarning(object message) => Engine.Print("[warning] " + message);
        public static void LogError(object message) => Engine.Print("[error] " + message);
        public static void LogException(Exception e) => Engine.Print("[exception] " + e);
    }

    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static int frameCount { get; private set; }
        internal static void Advance(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt; unscaledTime += dt;
            deltaTime = dt; time += deltaTime;
        }
        internal static void Reset() { time = deltaTime = unscaledTime = unscaledDeltaTime = 0; frameCount = 0; }
    }

    public enum KeyCode
    {
        Tab, Escape, Space, A, C, D, E, F, Q, R, S, W, UpArrow, DownArrow, RightArrow, LeftArrow
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>(), held = new HashSet<KeyCode>();
        static readonly HashSet<int> mouseDown = new HashSet<int>();
        static float scroll;
        public static Vector3 mousePosition { get; set; }

        public static bool GetKeyDown(KeyCode k) => down.Contains(k);
        public static bool GetKey(KeyCode k) => held.Contains(k);
        public static bool GetMouseButtonDown(int b) => mouseDown.Contains(b);
        /// <summary>
        /// Every axis other than "Mouse ScrollWheel" reads 0 here, including Unity's default axes
        /// such as Horizontal and Vertical.
        /// </summary>
        public static float GetAxis(string axis) => axis == "Mouse ScrollWheel" ? scroll : 0;

        // host part: what is pressed for the next frame
        public static void PressKey(KeyCode k) { down.Add(k); held.Add(k); }
        public static void HoldKey(KeyCode k, bool on) { if (on) held.Add(k); else held.Remove(k); }
        public static void PressMouse(int b) => mouseDown.Add(b);
        public static void Scroll(float amount) => scroll = amount;
        internal static void EndFrame() { foreach (var k in down) held.Remove(k); down.Clear(); mouseDown.Clear(); scroll = 0; }
        internal static void Clear() { down.Clear(); held.Clear(); mouseDown.Clear(); scroll = 0; }
    }

    public static class Screen
    {
        public static int width { get; internal set; } = 1920;
        public static int height { get; internal set; } = 1080;
        /// <summary>
        /// The size changes at once, whereas Unity applies SetResolution at the end of the current
        /// frame.
        /// </summary>
        public static void SetResolution(int w, int h, bool full) { width = w; height = h; Engine.Print($"[screen] {w}x{h}{(full ? " fullscreen" : "")}"); }
    }

    public static class Application
    {
        static string dataPath;
        /// <summary>The save folder: UNITY_DATA_PATH, else "save" beside the program.</summary>
        public static string persistentDataPath
        {
            get
            {
                var p = dataPath ?? Environment.GetEnvironmentVariable("UNITY_DATA_PATH") ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "save");
                Directory.CreateDirectory(p);
                return p;
            }
            set => dataPath = value;
        }
        /// <summary>
        /// This is always true here, while Unity gives false in the editor outside play mode.
        /// </summary>
        public static bool isPlaying => true;
        public static void Quit() { Engine.Print("[application] quit"); Engine.QuitRequested = true; }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;
        static string file => Path.Combine(Application.persistentDataPath, "playerprefs.json");
        static Dictionary<string, string> Values => values ?? (values = File.Exists(file)
            ? Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(file))
            : new Dictionary<string, string>());
        public static void Reload() => values = null;
        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static int GetInt(string key, int def = 0) => Values.TryGetValue(key, out var v) && int.TryParse(v, out var i) ? i : def;
        public static void SetInt(string key, int v) => Values[key] = v.ToString();
        /// <summary>
        /// Nothing reaches the file unless Save is called, whereas Unity also writes PlayerPrefs
        /// when the application quits.
        /// </summary>
        public static void Save() => File.WriteAllText(file, Newtonsoft.Json.JsonConvert.SerializeObject(Values));
    }

    public class ScriptableObject : Object { }
    public class TextAsset : Object
    {
        public string text { get; }
        public TextAsset(string text) { this.text = text; }
        public override string ToString() => text;
    }
    public class Texture : Object { public virtual int width { get; set; } = 1; public virtual int height { get; set; } = 1; }
    public class Texture2D : Texture { public Texture2D(int w, int h) { width = w; height = h; } }
    public class RenderTexture : Texture
    {
        public RenderTexture(int w, int h, int depth) { width = w; height = h; }
        public void Release() { }
    }
    public class Sprite : Object
    {
        /// <summary>A blank sprite, as the host gives unwired image fields.</summary>
        public static Sprite Blank(string name) => new Sprite { name = name };
    }
    public class AudioClip : Object
    {
        public static AudioClip Blank(string name) => new AudioClip { name = name };
    }

    public static class Resources
    {
        static string root;
        /// <summary>The Resources folder: "Resources" beside the program.</summary>
        public static string Root
        {
            get => root ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources");
            set => root = value;
        }
        static readonly string[] images = { ".png", ".jpg", ".jpeg", ".psd" };
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

        static IEnumerable<string> Files(string folder) =>
            Directory.Exists(folder) ? Directory.GetFiles(folder).Where(f => !f.EndsWith(".meta")) : Enumerable.Empty<string>();

        static Object LoadFile(string file, Type t)
        {
            string key = file + "|" + t.Name;
            if (cache.TryGetValue(key, out var o)) return o;
            bool image = images.Contains(Path.GetExtension(file).ToLowerInvariant());
            string name = Path.GetFileNameWithoutExtension(file);
            if (t == typeof(TextAsset) && !image) o = new TextAsset(File.ReadAllText(file)) { name = name };
            else if ((t == typeof(Sprite) || t == typeof(Object)) && image) o = new Sprite { name = name };
            else if (t == typeof(Texture2D) && image) o = new Texture2D(1, 1) { name = name };
            else if (t == typeof(AudioClip)) o = new AudioClip { name = name };
            if (o != null) cache[key] = o;
            return o;
        }

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        public static Object Load(string path, Type t)
        {
            string dir = Path.Combine(Root, Path.GetDirectoryName(path) ?? "");
            string name = Path.GetFileName(path);
            foreach (var f in Files(dir).OrderBy(f => f, StringComparer.Ordinal))
                if (Path.GetFileNameWithoutExtension(f) == name && LoadFile(f, t) is Object o) return o;
            return null;
        }
        public static T[] LoadAll<T>(string folder) where T : Object =>
            Files(Path.Combine(Root, folder)).OrderBy(f => Path.GetFileNameWithoutExtension(f), StringComparer.Ordinal)
                .Select(f => LoadFile(f, typeof(T))).OfType<T>().ToArray();
    }
}
