// Stand-in for UnityEngine's PlayerPrefs, kept in prefs.json under Application.persistentDataPath (Unity engine, absent here).
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        // Ints, floats and strings are kept apart, as in Unity (GetInt of a float key gives the default).
        class Store
        {
            public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, float> floats { get; set; } = new Dictionary<string, float>();
            public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
        }

        static Store _store;

        /// <summary>
        /// Unity keeps prefs in a platform store, such as the registry on Windows or a plist on
        /// macOS, not in a JSON file under persistentDataPath.
        /// </summary>
        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "prefs.json"); } }

        // Drops the in-memory copy; the next access reads the file again (called by Engine.Reset).
        internal static void Forget() { _store = null; }

        static Store Data {
            get {
                if (_store == null) {
                    try {
                        _store = File.Exists(FilePath) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(FilePath)) : null;
                    } catch (JsonException) {
                        _store = null;
                    }
                    if (_store == null) _store = new Store();
                }
                return _store;
            }
        }

        static void Save() {
            Directory.CreateDirectory(Application.persistentDataPath);
            string tmp = FilePath + ".tmp";
            File.WriteAllText(tmp, JsonSerializer.Serialize(_store, new JsonSerializerOptions { WriteIndented = true }));
            File.Move(tmp, FilePath, true);
        }

        public static int GetInt(string key, int defaultValue) { int v; return Data.ints.TryGetValue(key, out v) ? v : defaultValue; }
        /// <summary>
        /// Each setter here writes the file at once, while Unity holds changes in memory until
        /// PlayerPrefs.Save or application quit.
        /// </summary>
        public static void SetInt(string key, int value) { Data.ints[key] = value; Data.floats.Remove(key); Data.strings.Remove(key); Save(); }

        public static float GetFloat(string key, float defaultValue) { float v; return Data.floats.TryGetValue(key, out v) ? v : defaultValue; }
        public static void SetFloat(string key, float value) { Data.floats[key] = value; Data.ints.Remove(key); Data.strings.Remove(key); Save(); }

        public static string GetString(string key, string defaultValue) { string v; return Data.strings.TryGetValue(key, out v) ? v : defaultValue; }
        public static void SetString(string key, string value) { Data.strings[key] = value ?? ""; Data.ints.Remove(key); Data.floats.Remove(key); Save(); }
    }
}
