// Stands in for UnityEngine.PlayerPrefs: key/value settings kept in memory, or in a file chosen by
// the host with UseFile (written on every change).
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, object> prefs = new Dictionary<string, object>();
        static string file;

        /// <summary>Loads the prefs from path (if it exists) and saves them there from now on.</summary>
        public static void UseFile(string path)
        {
            file = path;
            prefs.Clear();
            if (!File.Exists(path)) return;
            var stored = JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(path));
            foreach (var kv in stored)
            {
                string v = kv.Value[1];
                prefs[kv.Key] = kv.Value[0] == "int" ? int.Parse(v, CultureInfo.InvariantCulture)
                    : kv.Value[0] == "float" ? float.Parse(v, CultureInfo.InvariantCulture) : (object)v;
            }
        }

        public static void Save()
        {
            if (file == null) return;
            var stored = new Dictionary<string, string[]>();
            foreach (var kv in prefs)
                stored[kv.Key] = new[] { kv.Value is int ? "int" : kv.Value is float ? "float" : "string",
                    string.Format(CultureInfo.InvariantCulture, "{0}", kv.Value) };
            File.WriteAllText(file, JsonSerializer.Serialize(stored));
        }

        /// <summary>
        /// Unity keeps changes in memory and writes them to disk on Save or when the application
        /// quits. Here every set writes the file at once.
        /// </summary>
        static void Set(string key, object value) { prefs[key] = value; Save(); }
        static T Get<T>(string key, T defaultValue) { return prefs.TryGetValue(key, out var v) && v is T t ? t : defaultValue; }

        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetString(string key, string value) { Set(key, value); }
        public static int GetInt(string key, int defaultValue = 0) { return Get(key, defaultValue); }
        public static string GetString(string key, string defaultValue = "") { return Get(key, defaultValue); }
        public static bool HasKey(string key) { return prefs.ContainsKey(key); }
        public static void DeleteKey(string key) { if (prefs.Remove(key)) Save(); }

        internal static void Reset() { prefs.Clear(); file = null; }
    }
}
