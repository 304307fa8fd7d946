/*
 * Keeps typed values by string key in memory and converts them to and from the bytes of one NP
 * file. The layout is an entry count, then for each entry the key, a one-byte type tag and the
 * value.
 */
using System.Collections.Generic;
using System.IO;

namespace AlvoLor.IO.Formats.NP
{
    /// <summary>
    /// A key/value store (int, float, string, bool) saved as one NP file.
    /// </summary>
    public class NpPropertiesFile : NpInternalFile
    {
        /// <summary>
        /// A key holds one value of any of the four types; setting a key again replaces both the
        /// value and its type.
        /// </summary>
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public NpPropertiesFile(string name) : base(name)
        {
        }

        public void SetInt(string key, int value) { values[key] = value; }
        public void SetFloat(string key, float value) { values[key] = value; }
        /// <summary>
        /// Null is stored as an empty string, so WriteInternal never meets a null.
        /// </summary>
        public void SetString(string key, string value) { values[key] = value ?? string.Empty; }
        public void SetBool(string key, bool value) { values[key] = value; }

        public int GetInt(string key, int defaultValue = 0) { return Get(key, defaultValue); }
        public float GetFloat(string key, float defaultValue = 0f) { return Get(key, defaultValue); }
        public string GetString(string key, string defaultValue = "") { return Get(key, defaultValue); }
        public bool GetBool(string key, bool defaultValue = false) { return Get(key, defaultValue); }

        private T Get<T>(string key, T defaultValue)
        {
            object value;
            // A missing key, or a value of another type, gives the default: after SetFloat("k",
            // 2f), GetInt("k") returns 0, not 2.
            return values.TryGetValue(key, out value) && value is T ? (T) value : defaultValue;
        }

        protected override void WriteInternal(BinaryWriter writer)
        {
            writer.Write(values.Count);
            foreach (var pair in values)
            {
                writer.Write(pair.Key);
                // Tags are 0 for int, 1 for float, 2 for string and 3 for bool; anything else goes
                // to the string branch, and through the setters only strings reach it.
                if (pair.Value is int) { writer.Write((byte) 0); writer.Write((int) pair.Value); }
                else if (pair.Value is float) { writer.Write((byte) 1); writer.Write((float) pair.Value); }
                else if (pair.Value is bool) { writer.Write((byte) 3); writer.Write((bool) pair.Value); }
                else { writer.Write((byte) 2); writer.Write((string) pair.Value); }
            }
        }

        protected override void ReadInternal(BinaryReader reader)
        {
            // Reading replaces all current values; if the data repeats a key, the last value is
            // kept.
            values.Clear();
            var count = reader.ReadInt32();
            for (var i = 0; i < count; i++)
            {
                var key = reader.ReadString();
                switch (reader.ReadByte())
                {
                    case 0: values[key] = reader.ReadInt32(); break;
                    case 1: values[key] = reader.ReadSingle(); break;
                    case 2: values[key] = reader.ReadString(); break;
                    case 3: values[key] = reader.ReadBoolean(); break;
                    // An unknown tag ends the read with an exception, and entries read before it
                    // stay in the store.
                    default: throw new InvalidDataException("Bad value type for " + key);
                }
            }
        }
    }
}
