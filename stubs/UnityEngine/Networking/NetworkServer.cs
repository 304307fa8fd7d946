// Stand-in for the Unity engine (UnityEngine.Networking): the server side of UNet (host model, in-process).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace UnityEngine.Networking
{
    public sealed class NetworkServer
    {
        private static readonly List<NetworkConnection> connectionList = new List<NetworkConnection>();
        private static uint nextNetId = 1;

        public static bool active { get; set; }
        public static bool localClientActive { get; set; }
        public static int listenPort { get; private set; }
        public static ReadOnlyCollection<NetworkConnection> connections => connectionList.AsReadOnly();
        public static Dictionary<short, NetworkMessageDelegate> handlers { get; } = new Dictionary<short, NetworkMessageDelegate>();
        public static Dictionary<NetworkInstanceId, NetworkIdentity> objects { get; } = new Dictionary<NetworkInstanceId, NetworkIdentity>();

        /// <summary>Starts the server. Remote clients (TCP on the loopback address) are the online job's part.</summary>
        public static bool Listen(int serverPort)
        {
            listenPort = serverPort;
            active = true;
            return true;
        }

        public static bool Listen(string ipAddress, int serverPort) => Listen(serverPort);

        public static void Shutdown()
        {
            DisconnectAll();
            handlers.Clear();
            objects.Clear();
            active = false;
            localClientActive = false;
        }

        public static void DisconnectAll()
        {
            foreach (NetworkConnection conn in connectionList.ToArray()) conn.Disconnect();
            connectionList.Clear();
        }

        public static void RegisterHandler(short msgType, NetworkMessageDelegate handler) { handlers[msgType] = handler; }

        public static void UnregisterHandler(short msgType) { handlers.Remove(msgType); }

        public static void ClearHandlers() { handlers.Clear(); }

        public static bool SendToAll(short msgType, MessageBase msg)
        {
            bool ok = true;
            foreach (NetworkConnection conn in connectionList.ToArray()) ok &= conn.Send(msgType, msg);
            return ok;
        }

        public static bool SendToReady(GameObject contextObj, short msgType, MessageBase msg)
        {
            bool ok = true;
            foreach (NetworkConnection conn in connectionList.ToArray())
                if (conn.isReady) ok &= conn.Send(msgType, msg);
            return ok;
        }

        public static void SendToClient(int connectionId, short msgType, MessageBase msg)
        {
            foreach (NetworkConnection conn in connectionList.ToArray())
                if (conn.connectionId == connectionId) conn.Send(msgType, msg);
        }

        public static void SetClientReady(NetworkConnection conn) { conn.isReady = true; }

        public static void SetClientNotReady(NetworkConnection conn) { conn.isReady = false; }

        public static void SetAllClientsNotReady()
        {
            foreach (NetworkConnection conn in connectionList) conn.isReady = false;
        }

        /// <summary>Gives the object a netId and starts it on the server; on a host the local client starts it at once.</summary>
        public static void Spawn(GameObject obj)
        {
            NetworkIdentity identity = obj.GetComponent<NetworkIdentity>();
            if (identity == null || !active)
            {
                Debug.LogError("SpawnObject " + obj.name + ": no NetworkIdentity or the server is not active");
                return;
            }
            if (identity.isServer) return;
            if (identity.netId.IsEmpty()) identity.netId = new NetworkInstanceId(nextNetId++);
            objects[identity.netId] = identity;
            identity.isServer = true;
            if (!identity.localPlayerAuthority || identity.isLocalPlayer) identity.hasAuthority = true;
            foreach (NetworkBehaviour b in identity.Behaviours) b.OnStartServer();
            if (localClientActive) ClientScene.StartLocalObject(identity);
        }

        public static void UnSpawn(GameObject obj) { Forget(obj, false); }

        public static void Destroy(GameObject obj) { Forget(obj, true); }

        private static void Forget(GameObject obj, bool destroy)
        {
            NetworkIdentity identity = obj != null ? obj.GetComponent<NetworkIdentity>() : null;
            if (identity == null) return;
            if (objects.Remove(identity.netId) | ClientScene.objects.Remove(identity.netId))
                foreach (NetworkBehaviour b in identity.Behaviours) b.OnNetworkDestroy();
            identity.ClearState();
            if (destroy) Object.Destroy(obj);
        }

        public static GameObject FindLocalObject(NetworkInstanceId netId)
        {
            NetworkIdentity identity;
            return objects.TryGetValue(netId, out identity) && identity != null ? identity.gameObject : null;
        }

        /// <summary>Makes player the connection's player object and spawns it; for the host's own connection it is the local player.</summary>
        public static bool AddPlayerForConnection(NetworkConnection conn, GameObject player, short playerControllerId)
        {
            NetworkIdentity identity = player.GetComponent<NetworkIdentity>();
            if (identity == null) return false;
            PlayerController controller = new PlayerController(player, playerControllerId);
            conn.playerControllers.Add(controller);
            identity.playerControllerId = playerControllerId;
            identity.connectionToClient = conn;
            if (conn.peer != null)
            {
                identity.isLocalPlayer = true;
                identity.connectionToServer = conn.peer;
                conn.peer.playerControllers.Add(controller);
                ClientScene.localPlayers.Add(controller);
            }
            else if (conn.isConnected)
            {
                throw new NotImplementedException("online play");
            }
            Spawn(player);
            if (identity.isLocalPlayer)
                foreach (NetworkBehaviour b in identity.Behaviours) b.OnStartLocalPlayer();
            return true;
        }

        internal static void AddConnection(NetworkConnection conn)
        {
            connectionList.Add(conn);
            conn.InvokeHandlerNoData(MsgType.Connect);
        }

        internal static void RemoveConnection(NetworkConnection conn) { connectionList.Remove(conn); }
    }
}
