using UnityEngine.Networking;

namespace AlvoLor.Networking
{
    /// <summary>
    /// Server-side record of a player; Connection is null for bots.
    /// </summary>
    public class PlayerInfo
    {
        public string Name;
        public bool IsBot;
        public short ControllerId;
        public PlayerState PlayerState;
        public NetworkConnection Connection;
    }
}
