// Stand-in for the Unity engine (UnityEngine.Networking.Match): a created/joined match and a listed one.
using System.Collections.Generic;
using UnityEngine.Networking.Types;

namespace UnityEngine.Networking.Match
{
    public class MatchInfo
    {
        public string address { get; set; }
        public int port { get; set; }
        public int domain { get; set; }
        public NetworkID networkId { get; set; } = NetworkID.Invalid;
        public NetworkAccessToken accessToken { get; set; } = new NetworkAccessToken();
        public NodeID nodeId { get; set; }
        public bool usingRelay { get; set; }

        public override string ToString() => string.Format("{0} @ {1}:{2}", networkId, address, port);
    }

    public class MatchInfoSnapshot
    {
        public NetworkID networkId { get; set; } = NetworkID.Invalid;
        public NodeID hostNodeId { get; set; }
        public string name { get; set; }
        public int averageEloScore { get; set; }
        public int maxSize { get; set; }
        public int currentSize { get; set; }
        public bool isPrivate { get; set; }
        public Dictionary<string, long> matchAttributes { get; set; } = new Dictionary<string, long>();
    }
}
