// Stand-in for the Unity engine (UnityEngine.Networking): binary reader matching NetworkWriter.
using System;
using System.IO;
using System.Text;

namespace UnityEngine.Networking
{
    /// <summary>
    /// Reads what NetworkWriter writes. Packed integers are read as 7-bit groups, low group first,
    /// so they do not match Unity's packed format, which stores values up to 240 in one byte.
    /// </summary>
    public class NetworkReader
    {
        private readonly MemoryStream stream;
        private readonly BinaryReader reader;

        public NetworkReader(NetworkWriter writer) : this(writer.ToArray()) { }

        public NetworkReader(byte[] buffer)
        {
            stream = new MemoryStream(buffer ?? new byte[0], false);
            reader = new BinaryReader(stream, Encoding.UTF8);
        }

        public char ReadChar() => (char) reader.ReadUInt16();
        public byte ReadByte() => reader.ReadByte();
        public sbyte ReadSByte() => reader.ReadSByte();
        public short ReadInt16() => reader.ReadInt16();
        public ushort ReadUInt16() => reader.ReadUInt16();
        public int ReadInt32() => reader.ReadInt32();
        public uint ReadUInt32() => reader.ReadUInt32();
        public long ReadInt64() => reader.ReadInt64();
        public ulong ReadUInt64() => reader.ReadUInt64();
        public float ReadSingle() => reader.ReadSingle();
        public double ReadDouble() => reader.ReadDouble();
        public bool ReadBoolean() => reader.ReadBoolean();

        public string ReadString() => Encoding.UTF8.GetString(ReadBytes(reader.ReadUInt16()));

        public byte[] ReadBytes(int count)
        {
            byte[] bytes = reader.ReadBytes(count);
            if (bytes.Length != count) throw new EndOfStreamException("NetworkReader: read past the end");
            return bytes;
        }

        public byte[] ReadBytesAndSize()
        {
            ushort count = reader.ReadUInt16();
            return count == 0 ? new byte[0] : ReadBytes(count);
        }

        public uint ReadPackedUInt32() => checked((uint) ReadPackedUInt64());

        public ulong ReadPackedUInt64()
        {
            ulong value = 0;
            for (int shift = 0; ; shift += 7)
            {
                byte b = reader.ReadByte();
                value |= (ulong) (b & 0x7F) << shift;
                if (b < 0x80) return value;
            }
        }

        public NetworkInstanceId ReadNetworkId() => new NetworkInstanceId(ReadPackedUInt32());

        public Vector2 ReadVector2() => new Vector2(ReadSingle(), ReadSingle());
        public Vector3 ReadVector3() => new Vector3(ReadSingle(), ReadSingle(), ReadSingle());
        public Quaternion ReadQuaternion() => new Quaternion(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle());
        public Color ReadColor() => new Color(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle());

        public TMsg ReadMessage<TMsg>() where TMsg : MessageBase, new()
        {
            TMsg msg = new TMsg();
            msg.Deserialize(this);
            return msg;
        }
    }
}
