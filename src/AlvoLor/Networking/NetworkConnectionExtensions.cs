using UnityEngine.Networking;

namespace AlvoLor.Networking
{
    public static class NetworkConnectionExtensions
    {
        /// <summary>
        /// Round-trip time in ms; the host's local connection has none.
        /// </summary>
        public static int GetPingMs(this NetworkConnection connection)
        {
            return 0;
        }
    }
}
