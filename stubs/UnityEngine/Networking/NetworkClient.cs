// Stand-in for the Unity engine (UnityEngine.Networking): the client side of UNet and its scene of networked objects.
using System;
using System.Collections.Generic;
using UnityEngine.Networking.Match;
using UnityEngine.Networking.NetworkSystem;

namespace UnityEngine.Networking
{
    public class NetworkClient
    {
        private static readonly List<NetworkClient> clients = new List<NetworkClient>();

        public static bool active { get; set; }

        public NetworkConnection connection;
        public string serverIp = string.Empty;
        public int serverPort;

        public NetworkClient() { clients.Add(this); }

        public Dictionary<short, NetworkMessageDelegate> handlers { get; } = new Dictionary<short, NetworkMessageDelegate>();

        /// <summary>Connects over TCP; the Connect handler (or Disconnect, when it fails) runs on a later frame.</summary>
        public void Connect(string serverIp, int serverPort)
        {
            this.serverIp = serverIp;
            this.serverPort = serverPort;
            // Unity's client connects over its UDP-based transport layer, while this one opens a
            // TCP link through Transport.
            connection = Transport.Connect(serverIp, serverPort, handlers);
            active = true;
        }

        /// <summary>
        /// Unity connects through the match's relay server, while here the link goes straight to
        /// the stored address and port.
        /// </summary>
        public void Connect(MatchInfo matchInfo) { Connect(matchInfo.address, matchInfo.port); }

        public bool Send(short msgType, MessageBase msg) => connection != null && connection.Send(msgType, msg);

        public void RegisterHandler(short msgType, NetworkMessageDelegate handler) { handlers[msgType] = handler; }

        public void UnregisterHandler(short msgType) { handlers.Remove(msgType); }

        public void Disconnect()
        {
            if (connection != null) connection.Disconnect();
        }

        /// <summary>Disconnects and forgets this client; ends the host's local client.</summary>
        public void Shutdown()
        {
            Disconnect();
            if (connection != null && connection.peer != null) NetworkServer.localClientActive = false;
            if (connection != null) ClientScene.Clear();
            connection = null;
            clients.Remove(this);
            active = clients.Count > 0;
        }

        public static void ShutdownAll()
        {
            foreach (NetworkClient client in clients.ToArray()) client.Shutdown();
        }
    }

    public class ClientScene
    {
        private static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();

        internal static List<PlayerController> localPlayers { get; } = new List<PlayerController>();
        public static bool ready { get; private set; }
        public static Dictionary<NetworkInstanceId, NetworkIdentity> objects { get; } = new Dictionary<NetworkInstanceId, NetworkIdentity>();

        /// <summary>Starts the host's own client: both ends in this process, messages delivered directly.</summary>
        public static NetworkClient ConnectLocalServer()
        {
            NetworkClient client = new NetworkClient { serverIp = "localServer", serverPort = NetworkServer.listenPort };
            NetworkConnection toServer = new NetworkConnection { connectionId = 0, address = "localServer", handlers = client.handlers };
            NetworkConnection toClient = new NetworkConnection { connectionId = 0, address = "localClient", handlers = NetworkServer.handlers };
            toServer.peer = toClient;
            toClient.peer = toServer;
            client.connection = toServer;
            NetworkClient.active = true;
            NetworkServer.localClientActive = true;
            NetworkServer.AddConnection(toClient);
            // As in Unity, the local client hears of its connection on its next update, after the caller registered handlers.
            NetworkUpdater.Post(() => { if (toServer.isConnected) toServer.InvokeHandlerNoData(MsgType.Connect); });
            return client;
        }

        public static bool Ready(NetworkConnection conn)
        {
            // A second call returns false without the error Unity logs for it.
            if (ready) return false;
            ready = true;
            conn.isReady = true;
            if (conn.peer != null) NetworkServer.SetClientReady(conn.peer);
            else conn.Send(MsgType.Ready, new RawMessage(new NetworkWriter()));
            return true;
        }

        internal static void SetNotReady() { ready = false; }

        /// <summary>A remote client's share of the server's messages: spawn, destroy, state updates, RPCs, not-ready.</summary>
        internal static bool Handle(NetworkConnection conn, short msgType, NetworkReader reader)
        {
            // Unity's client also handles ownership, scene objects and SyncLists, which this one
            // does not.
            switch (msgType)
            {
                case MsgType.ObjectSpawn: Spawn(conn, reader); return true;
                case MsgType.ObjectDestroy:
                    GameObject go = FindLocalObject(reader.ReadNetworkId());
                    if (go != null) Object.Destroy(go);
                    return true;
                case MsgType.UpdateVars:
                    NetworkIdentity identity;
                    if (objects.TryGetValue(reader.ReadNetworkId(), out identity) && identity != null) ReadBehaviours(reader, identity, false);
                    return true;
                case MsgType.Rpc:
                    NetworkBehaviour.InvokeRpc(reader);
                    return true;
                case MsgType.NotReady: ready = false; return true;
            }
            return false;
        }

        /// <summary>
        /// Unity identifies the prefab by a NetworkHash128 asset id and marks the local player with
        /// a separate Owner message, while here the id is the prefab's name, and the ownership flag
        /// and controller id come in the spawn message itself.
        /// </summary>
        private static void Spawn(NetworkConnection conn, NetworkReader reader)
        {
            string assetId = reader.ReadString();
            NetworkInstanceId netId = reader.ReadNetworkId();
            Vector3 position = reader.ReadVector3();
            Quaternion rotation = reader.ReadQuaternion();
            bool owned = reader.ReadBoolean();
            short controllerId = reader.ReadInt16();
            GameObject prefab;
            if (!prefabs.TryGetValue(assetId, out prefab))
            {
                Debug.LogError("Failed to spawn server object, did you forget to add it to the NetworkManager? assetId=" + assetId + " netId=" + netId);
                return;
            }
            GameObject go = Object.Instantiate(prefab, position, rotation);
            go.name = prefab.name;
            NetworkIdentity identity = go.GetComponent<NetworkIdentity>();
            identity.netId = netId;
            identity.connectionToServer = conn;
            if (owned)
            {
                identity.isLocalPlayer = identity.hasAuthority = true;
                identity.playerControllerId = controllerId;
            }
            ReadBehaviours(reader, identity, true);
            StartLocalObject(identity);
            if (!owned) return;
            PlayerController controller = new PlayerController(go, controllerId);
            localPlayers.Add(controller);
            conn.playerControllers.Add(controller);
            foreach (NetworkBehaviour b in identity.Behaviours) b.OnStartLocalPlayer();
        }

        private static void ReadBehaviours(NetworkReader reader, NetworkIdentity identity, bool initialState)
        {
            NetworkBehaviour[] behaviours = identity.Behaviours;
            for (byte i = reader.ReadByte(); i != byte.MaxValue; i = reader.ReadByte())
            {
                byte[] data = reader.ReadBytesAndSize();
                if (i < behaviours.Length) behaviours[i].OnDeserialize(new NetworkReader(data), initialState);
            }
        }

        /// <summary>Asks the server for a player: sends MsgType.AddPlayer with an AddPlayerMessage carrying extraMessage.</summary>
        public static bool AddPlayer(NetworkConnection readyConn, short playerControllerId, MessageBase extraMessage)
        {
            // Unity also logs errors and refuses a controller id above its local-player limit or
            // one already in use, while here only a null connection or a negative id is refused,
            // silently.
            if (readyConn == null || playerControllerId < 0) return false;
            AddPlayerMessage msg = new AddPlayerMessage { playerControllerId = playerControllerId };
            if (extraMessage != null)
            {
                NetworkWriter writer = new NetworkWriter();
                extraMessage.Serialize(writer);
                msg.msgData = writer.ToArray();
                msg.msgSize = msg.msgData.Length;
            }
            return readyConn.Send(MsgType.AddPlayer, msg);
        }

        /// <summary>Clients instantiate the prefab for objects the server spawned from it (its name is the asset id).</summary>
        public static void RegisterPrefab(GameObject prefab)
        {
            // Unity logs an error and skips a prefab without a NetworkIdentity, while this stub
            // still registers it.
            prefabs[prefab.name] = prefab;
            NetworkIdentity identity = prefab.GetComponent<NetworkIdentity>();
            if (identity != null) identity.assetId = prefab.name;
        }

        public static GameObject FindLocalObject(NetworkInstanceId netId)
        {
            NetworkIdentity identity;
            return objects.TryGetValue(netId, out identity) && identity != null ? identity.gameObject : null;
        }

        internal static void StartLocalObject(NetworkIdentity identity)
        {
            objects[identity.netId] = identity;
            identity.isClient = true;
            foreach (NetworkBehaviour b in identity.Behaviours) b.OnStartClient();
            if (identity.hasAuthority)
                foreach (NetworkBehaviour b in identity.Behaviours) b.OnStartAuthority();
        }

        internal static void Clear()
        {
            localPlayers.Clear();
            objects.Clear();
            ready = false;
        }
    }
}
