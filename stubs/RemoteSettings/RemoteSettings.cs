// Stand-in for the remote config service: serves the values of the JSON file that the setting DERBY_REMOTE_SETTINGS
// names, read once when the game first asks (e.g. {"update_available": true, "update_version": "1.1"}); with no file,
// it serves no values, so no update is reported.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

public static class RemoteSettings
{
    private static readonly Dictionary<string, string> values = Load(Environment.GetEnvironmentVariable("DERBY_REMOTE_SETTINGS"));

    private static Dictionary<string, string> Load(string path)
    {
        if (string.IsNullOrEmpty(path) || !File.Exists(path))
            return new Dictionary<string, string>();
        using (JsonDocument json = JsonDocument.Parse(File.ReadAllText(path)))
            return json.RootElement.EnumerateObject().ToDictionary(p => p.Name,
                p => p.Value.ValueKind == JsonValueKind.String ? p.Value.GetString() : p.Value.GetRawText());
    }

    public static string GetString(string key, string defaultValue = "")
    {
        string value;
        return values.TryGetValue(key, out value) ? value : defaultValue;
    }

    public static bool GetBool(string key, bool defaultValue = false)
    {
        bool value;
        return bool.TryParse(GetString(key, null), out value) ? value : defaultValue;
    }
}
