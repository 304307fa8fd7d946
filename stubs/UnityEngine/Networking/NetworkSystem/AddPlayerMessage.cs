// Stand-in for the Unity engine (UnityEngine.Networking.NetworkSystem): the message ClientScene.AddPlayer sends.
namespace UnityEngine.Networking.NetworkSystem
{
    public class AddPlayerMessage : MessageBase
    {
        public short playerControllerId;
        public int msgSize;
        public byte[] msgData;
    }
}
