// Stand-in for the Unity engine (UnityEngine): Debug, Input, Application, PlayerPrefs, JsonUtility and
// Resources. Logs go to the console, input is set by the host, prefs live in a JSON file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>Each call writes one line to the console (a warning or error marked so).</summary>
    public static class Debug
    {
        public static void Log(object message) => Console.Out.WriteLine(message?.ToString() ?? "Null");

        public static void LogWarning(object message) => Log("Warning: " + message);

        public static void LogError(object message) => Log("Error: " + message);
    }

    /// <summary>The host presses; a press counts for the next frame only.</summary>
    public static class Input
    {
        private static bool mouseNext, mouseNow;
        private static HashSet<KeyCode> keysNext = new HashSet<KeyCode>(), keysNow = new HashSet<KeyCode>();

        /// <summary>The last pressed position, y from the screen bottom.</summary>
        public static Vector3 mousePosition { get; private set; }

        public static void PressMouse(Vector3 screenPosition)
        {
            mouseNext = true;
            mousePosition = screenPosition;
        }

        public static void PressKey(KeyCode key) => keysNext.Add(key);

        public static bool GetMouseButtonDown(int button) => button == 0 && mouseNow;

        public static bool GetKeyDown(KeyCode key) => keysNow.Contains(key);

        internal static void NextFrame()
        {
            mouseNow = mouseNext;
            mouseNext = false;
            (keysNow, keysNext) = (keysNext, keysNow);
            keysNext.Clear();
        }
    }

    public enum KeyCode
    {
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z
    }

    public enum SystemLanguage
    {
        Chinese,
        English,
        French,
        German,
        Italian,
        Japanese,
        Korean,
        Portuguese,
        Russian,
        Spanish,
        Turkish,
        ChineseSimplified,
        ChineseTraditional
    }

    public static class Application
    {
        /// <summary>From the LANG environment variable, read each time: tr_TR.UTF-8 is Turkish; unknown is English.</summary>
        public static SystemLanguage systemLanguage
        {
            get
            {
                string lang = Environment.GetEnvironmentVariable("LANG") ?? "";
                switch (lang.Split('_', '.', '-')[0].ToLowerInvariant())
                {
                    case "tr": return SystemLanguage.Turkish;
                    case "ru": return SystemLanguage.Russian;
                    case "zh": return SystemLanguage.Chinese;
                    case "ja": return SystemLanguage.Japanese;
                    case "ko": return SystemLanguage.Korean;
                    case "pt": return SystemLanguage.Portuguese;
                    case "de": return SystemLanguage.German;
                    case "fr": return SystemLanguage.French;
                    case "es": return SystemLanguage.Spanish;
                    case "it": return SystemLanguage.Italian;
                    default: return SystemLanguage.English;
                }
            }
        }
    }

    /// <summary>Kept in the JSON file at FilePath, read when the path changes and written on each change.</summary>
    public static class PlayerPrefs
    {
        public static string FilePath = "PlayerPrefs.json";

        private static Dictionary<string, object> values;
        private static string loadedFrom;

        private static Dictionary<string, object> Values
        {
            get
            {
                if (loadedFrom != FilePath)
                {
                    loadedFrom = FilePath;
                    values = new Dictionary<string, object>();
                    string json = File.Exists(FilePath) ? File.ReadAllText(FilePath) : "";
                    if (json.Trim().Length > 0)
                        foreach (var p in JsonDocument.Parse(json).RootElement.EnumerateObject())
                            values[p.Name] = p.Value.ValueKind == JsonValueKind.Number ? p.Value.GetInt32() : (object)p.Value.GetString();
                }
                return values;
            }
        }

        private static void Set(string key, object value)
        {
            Values[key] = value;
            File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
        }

        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;

        public static void SetInt(string key, int value) => Set(key, value);

        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;

        public static void SetString(string key, string value) => Set(key, value);

        public static void DeleteAll()
        {
            Values.Clear();
            File.WriteAllText(FilePath, "{}");
        }
    }

    /// <summary>The public fields of [Serializable] classes, lists of them included.</summary>
    public static class JsonUtility
    {
        private static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

        public static string ToJson(object obj) => obj == null ? "" : JsonSerializer.Serialize(obj, obj.GetType(), options);

        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, options);
    }

    public static class Resources
    {
        /// <summary>A TextAsset from Resources/&lt;path&gt;.* beside the program; null if none.</summary>
        public static T Load<T>(string path) where T : Object
        {
            var dir = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path) ?? "");
            if (typeof(T) != typeof(TextAsset) || !Directory.Exists(dir))
                return null;
            foreach (var file in Directory.GetFiles(dir, Path.GetFileName(path) + ".*"))
                return new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) } as T;
            return null;
        }

        /// <summary>Scene objects, active and inactive (prefabs are not included).</summary>
        public static T[] FindObjectsOfTypeAll<T>() => Engine.Find<T>(false);
    }
}
