// Stand-in for the Unity engine (UnityEngine.Networking): one end of a server-client link.
using System;
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    public class NetworkConnection
    {
        public int hostId = -1;
        public int connectionId = -1;
        public bool isReady;
        public string address;
        public float lastMessageTime;
        internal List<PlayerController> playerControllers = new List<PlayerController>();

        /// <summary>The other end when both ends live in this process (host and its local client).</summary>
        internal NetworkConnection peer;
        /// <summary>The handlers of the side owning this end (NetworkServer's or a NetworkClient's).</summary>
        internal Dictionary<short, NetworkMessageDelegate> handlers;
        internal bool connected = true;
        /// <summary>The socket of a remote link (TCP on the loopback address), what it received, and whether it is the server's end.</summary>
        internal System.Net.Sockets.TcpClient tcp;
        internal readonly System.Collections.Concurrent.ConcurrentQueue<(short type, byte[] data)[]> inbox = new System.Collections.Concurrent.ConcurrentQueue<(short, byte[])[]>();
        /// <summary>What this frame sent on a remote link, until Transport.Flush.</summary>
        internal readonly System.IO.MemoryStream outbox = new System.IO.MemoryStream();
        internal bool serverSide;

        public bool isConnected => connected;

        public virtual bool Send(short msgType, MessageBase msg)
        {
            if (!connected) return false;
            NetworkWriter writer = new NetworkWriter();
            msg.Serialize(writer);
            if (peer == null) return tcp != null && Transport.Send(this, msgType, writer.ToArray());
            return peer.InvokeHandler(msgType, new NetworkReader(writer), 0);
        }

        public bool InvokeHandlerNoData(short msgType) => InvokeHandler(msgType, null, 0);

        public bool InvokeHandler(short msgType, NetworkReader reader, int channelId)
        {
            NetworkMessageDelegate handler;
            if (handlers == null || !handlers.TryGetValue(msgType, out handler))
            {
                if (msgType > MsgType.Highest) Debug.LogError("Unknown message ID " + msgType + " connId:" + connectionId);
                return false;
            }
            lastMessageTime = Time.time;
            handler(new NetworkMessage { msgType = msgType, conn = this, reader = reader, channelId = channelId });
            return true;
        }

        /// <summary>Closes both ends; the other end's Disconnect handler runs.</summary>
        public virtual void Disconnect()
        {
            if (!connected) return;
            connected = false;
            isReady = false;
            NetworkServer.RemoveConnection(this);
            if (tcp != null) Transport.Close(this);
            if (peer == null || !peer.connected) return;
            peer.connected = false;
            peer.isReady = false;
            NetworkServer.RemoveConnection(peer);
            peer.InvokeHandlerNoData(MsgType.Disconnect);
        }

        public override string ToString() => "hostId: " + hostId + " connectionId: " + connectionId + " isReady: " + isReady;
    }

    /// <summary>Internal here (public in Unity): the framework has its own PlayerController, and both namespaces are imported together.</summary>
    internal class PlayerController
    {
        public short playerControllerId = -1;
        public NetworkIdentity unetView;
        public GameObject gameObject;

        public PlayerController(GameObject go, short playerControllerId)
        {
            gameObject = go;
            unetView = go.GetComponent<NetworkIdentity>();
            this.playerControllerId = playerControllerId;
        }
    }
}
