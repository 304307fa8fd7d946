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
        public static List<NetworkClient> allClients => clients;

        public NetworkConnection connection;
        public string serverIp = string.Empty;
        public int serverPort;

        public NetworkClient() { clients.Add(this); }

        public Dictionary<short, NetworkMessageDelegate> handlers { get; } = new Dictionary<short, NetworkMessageDelegate>();

        public bool isConnected => connection != null && connection.isConnected;

        public void Connect(string serverIp, int serverPort) { throw new NotImplementedException("online play"); }

        public void Connect(MatchInfo matchInfo) { throw new NotImplementedException("online play"); }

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
            if (connection != null && connection.peer != null)
            {
                NetworkServer.localClientActive = false;
                ClientScene.Clear();
            }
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
        public static NetworkConnection readyConnection { get; private set; }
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
            if (ready) return false;
            if (conn.peer == null) throw new NotImplementedException("online play");
            ready = true;
            readyConnection = conn;
            conn.isReady = true;
            NetworkServer.SetClientReady(conn.peer);
            return true;
        }

        public static bool AddPlayer(short playerControllerId) => AddPlayer(readyConnection, playerControllerId, null);

        public static bool AddPlayer(NetworkConnection readyConn, short playerControllerId) => AddPlayer(readyConn, playerControllerId, null);

        /// <summary>Asks the server for a player: sends MsgType.AddPlayer with an AddPlayerMessage carrying extraMessage.</summary>
        public static bool AddPlayer(NetworkConnection readyConn, short playerControllerId, MessageBase extraMessage)
        {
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

        public static void RegisterPrefab(GameObject prefab) { prefabs[prefab.name] = prefab; }

        public static void UnregisterPrefab(GameObject prefab) { prefabs.Remove(prefab.name); }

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
            readyConnection = null;
        }
    }
}
