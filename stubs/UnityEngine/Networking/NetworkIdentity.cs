// Stand-in for the Unity engine (UnityEngine.Networking): the component that makes a GameObject networked.
namespace UnityEngine.Networking
{
    /// <summary>
    /// Keeps a networked object's id, roles and links, and unregisters the object when it is
    /// destroyed; assetId is a string here, where Unity's is a NetworkHash128.
    /// </summary>
    public sealed class NetworkIdentity : MonoBehaviour
    {
        [SerializeField] private bool m_LocalPlayerAuthority;
        [SerializeField] private string m_AssetId;

        public bool localPlayerAuthority { get => m_LocalPlayerAuthority; set => m_LocalPlayerAuthority = value; }
        /// <summary>The registered prefab clients instantiate for this object (its name).</summary>
        public string assetId { get => m_AssetId; internal set => m_AssetId = value; }
        public NetworkInstanceId netId { get; internal set; }
        public bool isServer { get; internal set; }
        public bool isClient { get; internal set; }
        public bool isLocalPlayer { get; internal set; }
        public bool hasAuthority { get; internal set; }
        public short playerControllerId { get; internal set; } = -1;
        public NetworkConnection connectionToServer { get; internal set; }
        public NetworkConnection connectionToClient { get; internal set; }

        internal NetworkBehaviour[] Behaviours => GetComponents<NetworkBehaviour>();

        internal void ClearState()
        {
            netId = NetworkInstanceId.Zero;
            isServer = isClient = isLocalPlayer = hasAuthority = false;
            playerControllerId = -1;
            connectionToServer = connectionToClient = null;
        }

        private void OnDestroy()
        {
            if (netId.IsEmpty()) return;
            bool onServer = NetworkServer.objects.Remove(netId);
            if (onServer) NetworkServer.SendDestroy(netId);
            if (onServer | ClientScene.objects.Remove(netId))
                foreach (NetworkBehaviour b in Behaviours) b.OnNetworkDestroy();
        }
    }
}
