// Stand-in for the Unity engine (UnityEngine.Networking): binary writer for network messages and SyncVars.
using System;
using System.IO;
using System.Text;

namespace UnityEngine.Networking
{
    /// <summary>
    /// Writes little-endian values through BinaryWriter. Packed integers go out as 7-bit groups
    /// with a continuation bit, unlike Unity's packed format, where values up to 240 take one byte.
    /// </summary>
    public class NetworkWriter
    {
        private readonly MemoryStream stream;
        private readonly BinaryWriter writer;

        public NetworkWriter()
        {
            stream = new MemoryStream();
            writer = new BinaryWriter(stream, Encoding.UTF8);
        }

        public byte[] ToArray() => stream.ToArray();

        public void Write(char value) => writer.Write((ushort) value);
        public void Write(byte value) => writer.Write(value);
        public void Write(sbyte value) => writer.Write(value);
        public void Write(short value) => writer.Write(value);
        public void Write(ushort value) => writer.Write(value);
        public void Write(int value) => writer.Write(value);
        public void Write(uint value) => writer.Write(value);
        public void Write(long value) => writer.Write(value);
        public void Write(ulong value) => writer.Write(value);
        public void Write(float value) => writer.Write(value);
        public void Write(double value) => writer.Write(value);
        public void Write(bool value) => writer.Write(value);

        /// <summary>A ushort byte count then UTF-8; null is written as the empty string, as Unity does.</summary>
        public void Write(string value)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(value ?? string.Empty);
            if (bytes.Length > ushort.MaxValue) throw new IndexOutOfRangeException("NetworkWriter.Write(string) too long");
            writer.Write((ushort) bytes.Length);
            writer.Write(bytes);
        }

        public void Write(byte[] buffer, int count) => writer.Write(buffer, 0, count);

        public void WriteBytesAndSize(byte[] buffer, int count)
        {
            writer.Write((ushort) count);
            writer.Write(buffer, 0, count);
        }

        public void WriteBytesFull(byte[] buffer)
        {
            if (buffer == null) { writer.Write((ushort) 0); return; }
            WriteBytesAndSize(buffer, buffer.Length);
        }

        public void WritePackedUInt32(uint value) => WritePackedUInt64(value);

        public void WritePackedUInt64(ulong value)
        {
            while (value >= 0x80)
            {
                writer.Write((byte) (value | 0x80));
                value >>= 7;
            }
            writer.Write((byte) value);
        }

        public void Write(NetworkInstanceId value) => WritePackedUInt32(value.Value);

        public void Write(Vector2 value) { writer.Write(value.x); writer.Write(value.y); }
        public void Write(Vector3 value) { writer.Write(value.x); writer.Write(value.y); writer.Write(value.z); }
        public void Write(Quaternion value) { writer.Write(value.x); writer.Write(value.y); writer.Write(value.z); writer.Write(value.w); }
        public void Write(Color value) { writer.Write(value.r); writer.Write(value.g); writer.Write(value.b); writer.Write(value.a); }
    }
}
