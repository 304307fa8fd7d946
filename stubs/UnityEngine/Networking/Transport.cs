// Stand-in for the Unity engine (UnityEngine.Networking): remote links over TCP on the loopback address. A message is
// an int length, a short type and its bytes. As in UNet, what a frame sends goes out at its end as one batch (an int
// length and its messages); a reader thread queues each batch whole and the frame loop handles it in one go.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace UnityEngine.Networking
{
    internal static class Transport
    {
        private const short Opened = -1, Closed = -2;
        private static TcpListener listener;
        private static int nextConnectionId = 1;
        private static readonly List<NetworkConnection> links = new List<NetworkConnection>();

        internal static void Listen(int port)
        {
            var started = new TcpListener(IPAddress.Loopback, port);
            started.Start();
            listener = started;
            NetworkUpdater.Ensure();
        }

        internal static void StopListening()
        {
            listener?.Stop();
            listener = null;
        }

        /// <summary>A client's link to a server; its Connect (or Disconnect, on failure) handler runs on a later frame.</summary>
        internal static NetworkConnection Connect(string host, int port, Dictionary<short, NetworkMessageDelegate> handlers)
        {
            var conn = new NetworkConnection { connectionId = 0, address = host + ":" + port, handlers = handlers, tcp = new TcpClient() };
            links.Add(conn);
            NetworkUpdater.Ensure();
            new Thread(() =>
            {
                try { conn.tcp.Connect(host, port); }
                catch (Exception) { conn.inbox.Enqueue(new[] { (Closed, (byte[]) null) }); return; }
                conn.inbox.Enqueue(new[] { (Opened, (byte[]) null) });
                Read(conn);
            }) { IsBackground = true }.Start();
            return conn;
        }

        private static void Start(NetworkConnection conn)
        {
            links.Add(conn);
            new Thread(() => Read(conn)) { IsBackground = true }.Start();
        }

        private static void Read(NetworkConnection conn)
        {
            try
            {
                var reader = new BinaryReader(conn.tcp.GetStream());
                while (true)
                {
                    var batch = new BinaryReader(new MemoryStream(reader.ReadBytes(reader.ReadInt32())));
                    var messages = new List<(short, byte[])>();
                    while (batch.BaseStream.Position < batch.BaseStream.Length)
                    {
                        int length = batch.ReadInt32();
                        messages.Add((batch.ReadInt16(), batch.ReadBytes(length)));
                    }
                    conn.inbox.Enqueue(messages.ToArray());
                }
            }
            catch (Exception) { conn.inbox.Enqueue(new[] { (Closed, (byte[]) null) }); }
        }

        internal static bool Send(NetworkConnection conn, short msgType, byte[] data)
        {
            if (!conn.tcp.Connected) return false;
            var writer = new BinaryWriter(conn.outbox);
            writer.Write(data.Length);
            writer.Write(msgType);
            writer.Write(data);
            return true;
        }

        /// <summary>At the end of a frame: each link's messages of the frame go out as one batch.</summary>
        internal static void Flush()
        {
            foreach (NetworkConnection conn in links.ToArray()) Flush(conn);
        }

        private static void Flush(NetworkConnection conn)
        {
            if (conn.outbox.Length == 0) return;
            try
            {
                var stream = conn.tcp.GetStream();
                stream.Write(BitConverter.GetBytes((int) conn.outbox.Length));
                conn.outbox.WriteTo(stream);
            }
            catch (Exception) { }
            conn.outbox.SetLength(0);
        }

        internal static void Close(NetworkConnection conn)
        {
            Flush(conn);
            links.Remove(conn);
            try { conn.tcp.Close(); } catch (Exception) { }
        }

        /// <summary>Accepts new clients and handles what arrived, each link's messages in order.</summary>
        internal static void Poll()
        {
            while (listener != null && listener.Pending())
            {
                var conn = new NetworkConnection { connectionId = nextConnectionId++, handlers = NetworkServer.handlers, tcp = listener.AcceptTcpClient(), serverSide = true };
                conn.address = conn.tcp.Client.RemoteEndPoint.ToString();
                Start(conn);
                NetworkServer.AddConnection(conn);
            }
            foreach (NetworkConnection conn in links.ToArray())
                while (links.Contains(conn) && conn.inbox.TryDequeue(out var batch))
                foreach (var msg in batch)
                {
                    if (!links.Contains(conn)) break;
                    if (msg.type == Opened) conn.InvokeHandlerNoData(MsgType.Connect);
                    else if (msg.type == Closed)
                    {
                        bool wasOpen = conn.connected;
                        conn.connected = conn.isReady = false;
                        Close(conn);
                        NetworkServer.RemoveConnection(conn);
                        if (wasOpen) conn.InvokeHandlerNoData(MsgType.Disconnect);
                    }
                    else if (conn.serverSide && msg.type == MsgType.Ready) NetworkServer.SetClientReady(conn);
                    else if (conn.serverSide || !ClientScene.Handle(conn, msg.type, new NetworkReader(msg.data)))
                        conn.InvokeHandler(msg.type, new NetworkReader(msg.data), 0);
                }
        }
    }

    /// <summary>A message of bytes already written.</summary>
    internal class RawMessage : MessageBase
    {
        public byte[] data;

        public RawMessage(NetworkWriter writer) { data = writer.ToArray(); }

        public override void Serialize(NetworkWriter writer) { writer.Write(data, data.Length); }
    }
}
