using UnityEngine.Networking;

namespace AlvoLor.Networking.Messages
{
    /// <summary>Ids of the framework's own messages (above UNet's, below the game's 2000).</summary>
    public static class NetplayMsgType
    {
        public const short PlayerProfile = 100;
        public const short SpawnRequest = 101;
    }

    /// <summary>Rides in UNet's AddPlayer message: who is joining.</summary>
    public class JoinMessage : MessageBase
    {
        public string Name;
    }

    /// <summary>A local player's profile blob (PlayerState.SerializePlayerProfile), client to server.</summary>
    public class PlayerProfileMessage : MessageBase
    {
        public short ControllerId;
        public byte[] Data;
    }

    /// <summary>A local player asks for a pawn.</summary>
    public class SpawnRequestMessage : MessageBase
    {
        public short ControllerId;
    }
}
