// Stand-in for the Unity engine (UnityEngine.Networking.Match): a created/joined match and a listed one.
using UnityEngine.Networking.Types;

namespace UnityEngine.Networking.Match
{
    public class MatchInfo
    {
        /// <summary>
        /// Publicly settable in this stub, unlike Unity's MatchInfo, whose properties have private
        /// setters.
        /// </summary>
        public string address { get; set; }
        public int port { get; set; }
        public NetworkID networkId { get; set; } = NetworkID.Invalid;

        public override string ToString() => string.Format("{0} @ {1}:{2}", networkId, address, port);
    }

    public class MatchInfoSnapshot
    {
        public NetworkID networkId { get; set; } = NetworkID.Invalid;
        public string name { get; set; }
        public int maxSize { get; set; }
        public int currentSize { get; set; }
    }
}
