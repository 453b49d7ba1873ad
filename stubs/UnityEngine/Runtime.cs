// Stand-in for Unity's runtime services (Time, Input, Screen, Application, Debug, PlayerPrefs, Resources,
// RemoteSettings, Gizmos): values the host sets, PlayerPrefs kept in a file, assets read from a folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Only button 0 is tracked, so the mouse-button queries give false for any other button,
    /// unlike Unity, which also reports the right and middle buttons.
    /// </summary>
    public static class Time
    {
        internal static bool inFixedStep;
        static float scaledDelta;
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float deltaTime => inFixedStep ? fixedDeltaTime : scaledDelta;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1;
        public static int frameCount { get; private set; }

        internal static void BeginFrame(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            scaledDelta = dt * timeScale;
            time += scaledDelta;
            unscaledTime += dt;
        }
        internal static void Reset()
        {
            time = unscaledTime = unscaledDeltaTime = scaledDelta = 0;
            frameCount = 0;
            timeScale = 1;
        }
    }

    public enum KeyCode { None = 0, Backspace = 8, Return = 13, Escape = 27, Space = 32 }

    public static class Input
    {
        static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        static bool held, down, up;
        public static Vector3 mousePosition { get; private set; }

        /// <summary>Host: a key goes down during the next frame.</summary>
        public static void PressKey(KeyCode key) => keysDown.Add(key);
        /// <summary>Host: the pointer goes down, moves or goes up at a screen point during the next frame.</summary>
        public static void Pointer(Vector3 screenPosition, bool isDown)
        {
            mousePosition = screenPosition;
            if (isDown && !held) down = true;
            if (!isDown && held) up = true;
            held = isDown;
        }

        public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);
        public static bool GetMouseButtonDown(int button) => button == 0 && down;
        public static bool GetMouseButton(int button) => button == 0 && held;
        public static bool GetMouseButtonUp(int button) => button == 0 && up;

        internal static void EndFrame()
        {
            keysDown.Clear();
            down = up = false;
        }
        internal static void Reset()
        {
            EndFrame();
            held = false;
        }
    }

    public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation }

    public static class Screen
    {
        /// <summary>
        /// Width and height can be set here, while in Unity they are read-only and change only
        /// through Screen.SetResolution.
        /// </summary>
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
    }

    public enum SystemLanguage { English, ChineseSimplified, ChineseTraditional }

    public static class Application
    {
        public static bool isPlaying => true;
        public static bool isEditor => false;
        public static int targetFrameRate { get; set; } = -1;
        /// <summary>
        /// systemLanguage can be set here, while in Unity it is read-only and comes from the
        /// device, and this enum holds only three of Unity's languages.
        /// </summary>
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        /// <summary>Host: set once the game asks to quit.</summary>
        public static bool QuitRequested { get; internal set; }
        public static void Quit()
        {
            QuitRequested = true;
            PlayerPrefs.Save();
        }
    }

    public static class Debug
    {
        /// <summary>
        /// Each line goes to Host.Log as the kind prefix followed by the message, not to Unity's
        /// console, so warnings and errors differ only by that prefix.
        /// </summary>
        static void Write(string kind, object message)
        {
            string line = kind + message;
            Host.Log.Add(line);
        }
        public static void Log(object message) => Write("", message);
        public static void LogWarning(object message) => Write("Warning: ", message);
        public static void LogError(object message) => Write("Error: ", message);
        public static void LogException(Exception exception) => Write("Exception: ", exception);
    }

    /// <summary>Saved in a JSON file: UNITY_PLAYERPREFS names it, else playerprefs.json in the working folder.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, JsonElement> values;
        static string path;

        public static string Path
        {
            get => path ?? Environment.GetEnvironmentVariable("UNITY_PLAYERPREFS") ?? "playerprefs.json";
            set { path = value; values = null; }
        }

        static Dictionary<string, JsonElement> Values
        {
            get
            {
                if (values == null)
                    values = File.Exists(Path)
                        ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(Path))
                        : new Dictionary<string, JsonElement>();
                return values;
            }
        }

        static void Set(string key, object v) => Values[key] = JsonSerializer.SerializeToElement(v);
        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value);
        public static int GetInt(string key, int defaultValue = 0) =>
            Values.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.Number ? (int)v.GetDouble() : defaultValue;
        public static string GetString(string key, string defaultValue = "") =>
            Values.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : defaultValue;
        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void DeleteKey(string key) => Values.Remove(key);
        public static void Save() => File.WriteAllText(Path, JsonSerializer.Serialize(Values));
    }

    /// <summary>Assets from the Resources folder shipped with the game: text files, and ScriptableObjects as JSON of their fields.</summary>
    public static class Resources
    {
        static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();
        public static string Root = Environment.GetEnvironmentVariable("UNITY_RESOURCES") ?? System.IO.Path.Combine(AppContext.BaseDirectory, "Resources");

        public static T Load<T>(string path) where T : Object
        {
            if (loaded.TryGetValue(path, out var o)) return o as T;
            string dir = System.IO.Path.Combine(Root, System.IO.Path.GetDirectoryName(path) ?? "");
            string file = Directory.Exists(dir) ? Directory.GetFiles(dir, System.IO.Path.GetFileName(path) + ".*").FirstOrDefault() : null;
            if (file == null) return null;
            string text = File.ReadAllText(file);
            Object asset;
            if (typeof(T) == typeof(TextAsset)) asset = new TextAsset { text = text };
            else
            {
                asset = (Object)Activator.CreateInstance(typeof(T), true);
                foreach (var p in JsonDocument.Parse(text).RootElement.EnumerateObject())
                {
                    var f = typeof(T).GetField(p.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    f?.SetValue(asset, p.Value.Deserialize(f.FieldType, new JsonSerializerOptions { IncludeFields = true }));
                }
            }
            asset.name = System.IO.Path.GetFileName(path);
            loaded[path] = asset;
            return (T)asset;
        }
    }

    /// <summary>Remote values from a JSON file that UNITY_REMOTE_SETTINGS names; ForceUpdate reads it again and raises Updated.</summary>
    public static class RemoteSettings
    {
        public delegate void UpdatedEventHandler();
        public static event UpdatedEventHandler Updated;
        static Dictionary<string, JsonElement> values;

        static Dictionary<string, JsonElement> Values
        {
            get
            {
                if (values == null)
                {
                    string file = Environment.GetEnvironmentVariable("UNITY_REMOTE_SETTINGS");
                    values = file != null && File.Exists(file)
                        ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(file))
                        : new Dictionary<string, JsonElement>();
                }
                return values;
            }
        }

        internal static void Reset() => values = null;

        /// <summary>
        /// The file is read again on the next Get call and Updated is raised at once, while Unity's
        /// ForceUpdate asks the server and raises Updated when the download ends.
        /// </summary>
        public static void ForceUpdate()
        {
            values = null;
            Updated?.Invoke();
        }
        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out var v) ? v.GetInt32() : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0) => Values.TryGetValue(key, out var v) ? v.GetSingle() : defaultValue;
        public static bool GetBool(string key, bool defaultValue = false) => Values.TryGetValue(key, out var v) ? v.GetBoolean() : defaultValue;
    }

    /// <summary>Records what is drawn, for the editor's previews.</summary>
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static readonly List<string> Drawn = new List<string>();
        /// <summary>
        /// Nothing is drawn here: each call only appends a text line to Drawn, and the current
        /// color is not recorded, unlike Unity, which draws in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 from, Vector3 to) => Drawn.Add($"line {from} {to}");
        public static void DrawSphere(Vector3 center, float radius) => Drawn.Add($"sphere {center} {radius}");
        public static void DrawWireSphere(Vector3 center, float radius) => Drawn.Add($"wiresphere {center} {radius}");
    }
}
