// Stand-in for the Unity engine (UnityEngine.Networking.Types): matchmaking ids and the access token.
namespace UnityEngine.Networking.Types
{
    public enum NetworkID : ulong { Invalid = ulong.MaxValue }

    public enum NodeID : ushort { Invalid = 0 }

    public enum SourceID : ulong { Invalid = ulong.MaxValue }

    public enum AppID : ulong { Invalid = ulong.MaxValue }

    public class NetworkAccessToken
    {
        public byte[] array = new byte[64];
    }
}
