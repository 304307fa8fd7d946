// Stand-in for the Unity engine (UnityEngine): PlayerPrefs, kept in PlayerPrefs.json under Application.persistentDataPath.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Keeps ints and floats in per-type dictionaries, read lazily from a JSON file and reread when
    /// the data path changes; setting a key clears it from the other types. Unlike Unity, which
    /// also saves on quit, only Save writes the file here.
    /// </summary>
    public static class PlayerPrefs
    {
        sealed class Store
        {
            public Dictionary<string, int> Ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, float> Floats { get; set; } = new Dictionary<string, float>();
            public Dictionary<string, string> Strings { get; set; } = new Dictionary<string, string>();
        }

        static Store store;
        static string loadedFrom;
        static readonly object gate = new object();

        static string FilePath { get { return Path.Combine(EngineHost.DataPath, "PlayerPrefs.json"); } }

        static Store S
        {
            get
            {
                if (store == null || loadedFrom != FilePath)
                {
                    loadedFrom = FilePath;
                    store = File.Exists(loadedFrom) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(loadedFrom)) ?? new Store() : new Store();
                }
                return store;
            }
        }

        static void Remove(string key) { S.Ints.Remove(key); S.Floats.Remove(key); S.Strings.Remove(key); }

        public static void SetInt(string key, int value) { lock (gate) { Remove(key); S.Ints[key] = value; } }
        public static void SetFloat(string key, float value) { lock (gate) { Remove(key); S.Floats[key] = value; } }
        public static int GetInt(string key, int defaultValue = 0) { lock (gate) return S.Ints.TryGetValue(key, out var v) ? v : defaultValue; }
        public static float GetFloat(string key, float defaultValue = 0f) { lock (gate) return S.Floats.TryGetValue(key, out var v) ? v : defaultValue; }
        public static void DeleteKey(string key) { lock (gate) Remove(key); }

        public static void Save()
        {
            lock (gate)
            {
                var s = S;
                Directory.CreateDirectory(Path.GetDirectoryName(loadedFrom));
                File.WriteAllText(loadedFrom, JsonSerializer.Serialize(s, new JsonSerializerOptions { WriteIndented = true }));
            }
        }
    }
}
