/*
 * Exposes the update-notice values from RemoteSettings by key, reading them again on each get with
 * no caching. A missing key gives false for the two flags and an empty string for the others.
 */
namespace Derby
{
    /// <summary>
    /// Update notice settings read from the remote settings service.
    /// </summary>
    public static class DerbySettingsManager
    {
        public static bool IsUpdateAvailable
        {
            get { return RemoteSettings.GetBool("update_available"); }
        }

        public static bool IsUpdateMandatory
        {
            get { return RemoteSettings.GetBool("update_mandatory"); }
        }

        public static string UpdateVersion
        {
            get { return RemoteSettings.GetString("update_version"); }
        }

        public static string UpdateDescription
        {
            get { return RemoteSettings.GetString("update_description"); }
        }

        public static string UpdateUrl
        {
            get { return RemoteSettings.GetString("update_url"); }
        }
    }
}
