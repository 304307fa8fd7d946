// Stand-in for the Unity engine (UnityEngine.Networking): messages, their ids and handlers.
using System;
using System.Reflection;

namespace UnityEngine.Networking
{
    public delegate void NetworkMessageDelegate(NetworkMessage netMsg);

    /// <summary>A network message. Without an override, its public fields are written in declaration order, as the weaver does.</summary>
    public abstract class MessageBase
    {
        /// <summary>
        /// Unity's own Serialize and Deserialize are empty and the weaver generates overrides,
        /// while these use reflection at run time over the public instance fields, ordered by
        /// metadata token.
        /// </summary>
        public virtual void Deserialize(NetworkReader reader)
        {
            foreach (FieldInfo f in Fields()) f.SetValue(this, Read(reader, f.FieldType));
        }

        public virtual void Serialize(NetworkWriter writer)
        {
            foreach (FieldInfo f in Fields()) Write(writer, f.FieldType, f.GetValue(this));
        }

        private FieldInfo[] Fields()
        {
            FieldInfo[] fields = GetType().GetFields(BindingFlags.Public | BindingFlags.Instance);
            Array.Sort(fields, (a, b) => a.MetadataToken.CompareTo(b.MetadataToken));
            return fields;
        }

        /// <summary>Writes a value as the weaver writes a field of type t (public here for hand-written weaver code).</summary>
        public static void Write(NetworkWriter w, Type t, object v)
        {
            if (t.IsEnum)
            {
                w.WritePackedUInt64(Enum.GetUnderlyingType(t) == typeof(ulong) ? Convert.ToUInt64(v) : unchecked((ulong) Convert.ToInt64(v)));
                return;
            }
            switch (v)
            {
                case int x: w.Write(x); return;
                case uint x: w.Write(x); return;
                case short x: w.Write(x); return;
                case ushort x: w.Write(x); return;
                case byte x: w.Write(x); return;
                case sbyte x: w.Write(x); return;
                case long x: w.Write(x); return;
                case ulong x: w.Write(x); return;
                case float x: w.Write(x); return;
                case double x: w.Write(x); return;
                case bool x: w.Write(x); return;
                case char x: w.Write(x); return;
                case Vector2 x: w.Write(x); return;
                case Vector3 x: w.Write(x); return;
                case Quaternion x: w.Write(x); return;
                case Color x: w.Write(x); return;
                case NetworkInstanceId x: w.Write(x); return;
                case byte[] x: w.WriteBytesFull(x); return;
            }
            if (t == typeof(string)) { w.Write((string) v); return; }
            if (t == typeof(byte[])) { w.WriteBytesFull(null); return; }
            if (t.IsArray)
            {
                Array a = (Array) v;
                w.WritePackedUInt32(a == null ? 0u : (uint) a.Length);
                for (int i = 0; a != null && i < a.Length; i++) Write(w, t.GetElementType(), a.GetValue(i));
                return;
            }
            if (typeof(MessageBase).IsAssignableFrom(t)) { ((MessageBase) v).Serialize(w); return; }
            throw new NotSupportedException("MessageBase cannot serialize " + t);
        }

        /// <summary>
        /// Like Write, this helper is not part of Unity's MessageBase, and any type it does not
        /// list throws NotSupportedException.
        /// </summary>
        public static object Read(NetworkReader r, Type t)
        {
            if (t.IsEnum) return Enum.ToObject(t, r.ReadPackedUInt64());
            if (t == typeof(int)) return r.ReadInt32();
            if (t == typeof(uint)) return r.ReadUInt32();
            if (t == typeof(short)) return r.ReadInt16();
            if (t == typeof(ushort)) return r.ReadUInt16();
            if (t == typeof(byte)) return r.ReadByte();
            if (t == typeof(sbyte)) return r.ReadSByte();
            if (t == typeof(long)) return r.ReadInt64();
            if (t == typeof(ulong)) return r.ReadUInt64();
            if (t == typeof(float)) return r.ReadSingle();
            if (t == typeof(double)) return r.ReadDouble();
            if (t == typeof(bool)) return r.ReadBoolean();
            if (t == typeof(char)) return r.ReadChar();
            if (t == typeof(Vector2)) return r.ReadVector2();
            if (t == typeof(Vector3)) return r.ReadVector3();
            if (t == typeof(Quaternion)) return r.ReadQuaternion();
            if (t == typeof(Color)) return r.ReadColor();
            if (t == typeof(NetworkInstanceId)) return r.ReadNetworkId();
            if (t == typeof(string)) return r.ReadString();
            if (t == typeof(byte[])) return r.ReadBytesAndSize();
            if (t.IsArray)
            {
                Array a = Array.CreateInstance(t.GetElementType(), (int) r.ReadPackedUInt32());
                for (int i = 0; i < a.Length; i++) a.SetValue(Read(r, t.GetElementType()), i);
                return a;
            }
            if (typeof(MessageBase).IsAssignableFrom(t))
            {
                MessageBase m = (MessageBase) Activator.CreateInstance(t);
                m.Deserialize(r);
                return m;
            }
            throw new NotSupportedException("MessageBase cannot deserialize " + t);
        }
    }

    public class NetworkMessage
    {
        public short msgType;
        public NetworkConnection conn;
        public NetworkReader reader;
        public int channelId;

        public TMsg ReadMessage<TMsg>() where TMsg : MessageBase, new()
        {
            TMsg msg = new TMsg();
            msg.Deserialize(reader);
            return msg;
        }
    }

    /// <summary>
    /// Only part of Unity's MsgType is here; the ids given keep Unity's values, and Highest stays
    /// at Unity's 47 although no id from 38 to 46 is defined.
    /// </summary>
    public class MsgType
    {
        public const short ObjectDestroy = 1;
        public const short Rpc = 2;
        public const short ObjectSpawn = 3;
        public const short UpdateVars = 8;
        public const short Connect = 32;
        public const short Disconnect = 33;
        public const short Ready = 35;
        public const short NotReady = 36;
        public const short AddPlayer = 37;
        public const short Highest = 47;
    }
}
