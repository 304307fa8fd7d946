// Stand-in for the Unity engine (UnityEngine.Networking): the server side of UNet (host model, in-process).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace UnityEngine.Networking
{
    /// <summary>
    /// Runs the server in process: the host's own client is started directly, and remote clients
    /// are reached over TCP. Unlike Unity, spawned objects go to every ready remote client with no
    /// observer or visibility checks. Dirty state is sent every frame rather than at each
    /// behaviour's send interval.
    /// </summary>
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

        /// <summary>Starts the server; remote clients connect over TCP on the loopback address to serverPort.</summary>
        public static bool Listen(int serverPort)
        {
            // Unlike Unity, only the loopback address is bound, so other machines cannot connect.
            // If listening fails, the failure is only logged: the method still returns true and
            // marks the server active, where Unity's Listen returns false.
            try
            {
                Transport.Listen(serverPort);
            }
            catch (System.Net.Sockets.SocketException e)
            {
                Debug.LogWarning("Cannot listen on port " + serverPort + ": " + e.Message);
            }
            listenPort = serverPort;
            active = true;
            return true;
        }

        public static void Shutdown()
        {
            Transport.StopListening();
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

        /// <summary>A remote client that turns ready gets every spawned object, in spawn order.</summary>
        public static void SetClientReady(NetworkConnection conn)
        {
            conn.isReady = true;
            if (conn.tcp == null) return;
            foreach (NetworkIdentity identity in objects.Values.OrderBy(i => i.netId.Value).ToArray())
                if (identity != null) SendSpawn(conn, identity);
        }

        /// <summary>Before a scene change: every client must load it and say it is ready again.</summary>
        public static void SetAllClientsNotReady()
        {
            foreach (NetworkConnection conn in connectionList)
            {
                conn.isReady = false;
                if (conn.peer != null) ClientScene.SetNotReady();
                else conn.Send(MsgType.NotReady, new RawMessage(new NetworkWriter()));
            }
        }

        private static IEnumerable<NetworkConnection> RemoteReady => connectionList.Where(c => c.isReady && c.tcp != null).ToArray();

        internal static void SendToRemoteReady(short msgType, NetworkWriter writer)
        {
            foreach (NetworkConnection conn in RemoteReady) conn.Send(msgType, new RawMessage(writer));
        }

        /// <summary>The object's prefab id, netId, place, whether the client owns it, and each behaviour's full state.</summary>
        private static void SendSpawn(NetworkConnection conn, NetworkIdentity identity)
        {
            // This message layout is the stub's own, not Unity's ObjectSpawnMessage, and the asset
            // id goes out as a name string.
            NetworkWriter writer = new NetworkWriter();
            writer.Write(identity.assetId ?? identity.name);
            writer.Write(identity.netId);
            writer.Write(identity.transform.position);
            writer.Write(identity.transform.rotation);
            writer.Write(identity.connectionToClient == conn);
            writer.Write(identity.playerControllerId);
            WriteBehaviours(writer, identity, true);
            conn.Send(MsgType.ObjectSpawn, new RawMessage(writer));
        }

        /// <summary>Per behaviour (all of them, or the dirty ones): its index and its serialized bytes.</summary>
        private static void WriteBehaviours(NetworkWriter writer, NetworkIdentity identity, bool initialState)
        {
            NetworkBehaviour[] behaviours = identity.Behaviours;
            for (int i = 0; i < behaviours.Length; i++)
            {
                if (!initialState && behaviours[i].syncVarDirtyBits == 0) continue;
                NetworkWriter part = new NetworkWriter();
                behaviours[i].OnSerialize(part, initialState);
                writer.Write((byte) i);
                writer.WriteBytesFull(part.ToArray());
            }
            writer.Write(byte.MaxValue);
        }

        /// <summary>Each frame: the changed state of dirty objects goes to the ready remote clients; the bits are cleared.</summary>
        internal static void SendDirtyObjects()
        {
            if (!active) return;
            bool remote = RemoteReady.Any();
            foreach (NetworkIdentity identity in objects.Values.ToArray())
            {
                if (identity == null || identity.Behaviours.All(b => b.syncVarDirtyBits == 0)) continue;
                if (!remote)
                {
                    foreach (NetworkBehaviour b in identity.Behaviours) b.ClearAllDirtyBits();
                    continue;
                }
                NetworkWriter writer = new NetworkWriter();
                writer.Write(identity.netId);
                WriteBehaviours(writer, identity, false);
                SendToRemoteReady(MsgType.UpdateVars, writer);
                foreach (NetworkBehaviour b in identity.Behaviours) b.ClearAllDirtyBits();
            }
        }

        internal static void SendDestroy(NetworkInstanceId netId)
        {
            NetworkWriter writer = new NetworkWriter();
            writer.Write(netId);
            SendToRemoteReady(MsgType.ObjectDestroy, writer);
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
            foreach (NetworkConnection conn in RemoteReady) SendSpawn(conn, identity);
        }

        public static void Destroy(GameObject obj) { Forget(obj, true); }

        private static void Forget(GameObject obj, bool destroy)
        {
            NetworkIdentity identity = obj != null ? obj.GetComponent<NetworkIdentity>() : null;
            if (identity == null) return;
            bool onServer = objects.Remove(identity.netId);
            if (onServer) SendDestroy(identity.netId);
            if (onServer | ClientScene.objects.Remove(identity.netId))
                foreach (NetworkBehaviour b in identity.Behaviours) b.OnNetworkDestroy();
            identity.ClearState();
            if (destroy) Object.Destroy(obj);
        }

        /// <summary>Makes player the connection's player object and spawns it; for the host's own connection it is the local player.</summary>
        public static bool AddPlayerForConnection(NetworkConnection conn, GameObject player, short playerControllerId)
        {
            NetworkIdentity identity = player.GetComponent<NetworkIdentity>();
            if (identity == null) return false;
            // Unlike Unity, nothing stops a second player with the same playerControllerId from
            // being added to one connection.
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
