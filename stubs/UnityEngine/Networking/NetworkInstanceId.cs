// Stand-in for the Unity engine (UnityEngine.Networking): the id of a spawned networked object.
using System;

namespace UnityEngine.Networking
{
    /// <summary>
    /// Unlike Unity's version, this struct has no == or != operators and no Invalid id.
    /// </summary>
    public struct NetworkInstanceId : IEquatable<NetworkInstanceId>
    {
        internal static NetworkInstanceId Zero = new NetworkInstanceId(0);

        private uint m_Value;

        public NetworkInstanceId(uint value) { m_Value = value; }

        public uint Value => m_Value;

        public bool IsEmpty() => m_Value == 0;

        public bool Equals(NetworkInstanceId other) => m_Value == other.m_Value;

        public override bool Equals(object obj) => obj is NetworkInstanceId other && Equals(other);

        public override int GetHashCode() => (int) m_Value;

        public override string ToString() => m_Value.ToString();
    }
}
