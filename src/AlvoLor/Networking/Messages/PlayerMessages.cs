using UnityEngine.Networking;

namespace AlvoLor.Networking.Messages
{
    /// <summary>
    /// Ids of the framework's own messages (above UNet's, below the game's 2000).
    /// </summary>
    public static class NetplayMsgType
    {
        public const short PlayerProfile = 100;
        public const short SpawnRequest = 101;
        public const short ServerSettings = 102;
        public const short Time = 103;
        public const short Input = 104;
    }

    /// <summary>
    /// Server to client: the scene and game mode to load, and what the client shows of the server.
    /// </summary>
    public class ServerSettingsMessage : MessageBase
    {
        public string Scene;
        public string GameMode;
        public bool IsPrivate;
        public int MaxPlayers;
    }

    /// <summary>
    /// Server to client: the server's clock, so NetplayManager.Time is one clock.
    /// </summary>
    public class TimeMessage : MessageBase
    {
        public float Time;
    }

    /// <summary>
    /// A remote client's local player input, for its controller on the server.
    /// </summary>
    public class InputMessage : MessageBase
    {
        public short ControllerId;
        public float MoveX;
        public float MoveY;
        public bool Speed;
        public bool Enabled;
    }

    /// <summary>
    /// Rides in UNet's AddPlayer message: who is joining.
    /// </summary>
    public class JoinMessage : MessageBase
    {
        public string Name;
    }

    /// <summary>
    /// A local player's profile blob (PlayerState.SerializePlayerProfile), client to server.
    /// </summary>
    public class PlayerProfileMessage : MessageBase
    {
        public short ControllerId;
        public byte[] Data;
    }

    /// <summary>
    /// A local player asks for a pawn.
    /// </summary>
    public class SpawnRequestMessage : MessageBase
    {
        public short ControllerId;
    }
}
