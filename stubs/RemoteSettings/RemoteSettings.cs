// Stand-in for the remote config service: holds no remote values (so no update is reported) unless a test sets them.
using System.Collections.Generic;

public static class RemoteSettings
{
    private static readonly Dictionary<string, string> values = new Dictionary<string, string>();

    /// <summary>For tests: sets a remote value; null removes it.</summary>
    public static void Set(string key, string value)
    {
        if (value == null)
            values.Remove(key);
        else
            values[key] = value;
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
