// Stand-in for UnityEngine.PlayerPrefs (Unity engine, not available here): a JSON object file in Application.persistentDataPath.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> values = new Dictionary<string, object>();
        static string loadedFrom;

        /// <summary>
        /// Unity keeps PlayerPrefs in a platform store such as the registry or a plist file, not in
        /// a JSON file under persistentDataPath.
        /// </summary>
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Dictionary<string, object> Values
        {
            get
            {
                if (loadedFrom == Application.persistentDataPath) return values;
                values.Clear();
                loadedFrom = Application.persistentDataPath;
                if (!File.Exists(FilePath)) return values;
                try
                {
                    using var doc = JsonDocument.Parse(File.ReadAllText(FilePath));
                    foreach (var p in doc.RootElement.EnumerateObject())
                    {
                        if (p.Value.ValueKind == JsonValueKind.String) values[p.Name] = p.Value.GetString();
                        else if (p.Value.ValueKind == JsonValueKind.Number && p.Value.TryGetInt32(out int i)) values[p.Name] = i;
                    }
                }
                catch (Exception e) when (e is JsonException || e is InvalidOperationException) { Debug.LogError("PlayerPrefs file unreadable: " + e.Message); }
                return values;
            }
        }

        internal static void Unload() => loadedFrom = null;

        static T Get<T>(string key, T defaultValue) => Values.TryGetValue(key, out var v) && v is T t ? t : defaultValue;

        /// <summary>
        /// This stub writes the whole file on every set, while Unity keeps changes in memory until
        /// Save is called or the application quits.
        /// </summary>
        static void Set(string key, object value)
        {
            Values[key] = value;
            Save();
        }

        public static string GetString(string key, string defaultValue = "") => Get(key, defaultValue);
        public static void SetString(string key, string value) => Set(key, value ?? "");
        public static void SetInt(string key, int value) => Set(key, value);

        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            using (var stream = File.Create(FilePath + ".tmp"))
            using (var w = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = true }))
            {
                w.WriteStartObject();
                foreach (var p in Values)
                {
                    if (p.Value is string s) w.WriteString(p.Key, s);
                    else w.WriteNumber(p.Key, (int)p.Value);
                }
                w.WriteEndObject();
            }
            File.Move(FilePath + ".tmp", FilePath, true);
        }
    }
}
