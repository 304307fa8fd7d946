using System.Collections.Generic;
using UnityEngine.Networking;

namespace AlvoLor.Networking
{
    /// <summary>
    /// Server-side record of a connected client; IsReady once it has loaded the scene.
    /// </summary>
    public class ClientInfo
    {
        public bool IsReady;
        public NetworkConnection Connection;
        public readonly List<PlayerInfo> Players = new List<PlayerInfo>();
    }
}
