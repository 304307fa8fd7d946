// Stand-in for the Unity engine (UnityEngine.Networking): NetworkManager, here only the shared match state.
using UnityEngine.Networking.Match;

namespace UnityEngine.Networking
{
    public class NetworkManager : MonoBehaviour
    {
        private static NetworkManager instance;

        /// <summary>Where remote clients reach this host: settings DERBY_ADDRESS (default localhost) and DERBY_PORT (default 7777).</summary>
        public string networkAddress = System.Environment.GetEnvironmentVariable("DERBY_ADDRESS") ?? "localhost";
        public int networkPort = int.TryParse(System.Environment.GetEnvironmentVariable("DERBY_PORT"), out int port) ? port : 7777;
        public MatchInfo matchInfo;
        public NetworkMatch matchMaker;

        /// <summary>The running NetworkManager; one is created (and kept across scenes) when none exists.</summary>
        public static NetworkManager singleton
        {
            get
            {
                if (instance == null)
                {
                    GameObject go = new GameObject("NetworkManager");
                    DontDestroyOnLoad(go);
                    instance = go.AddComponent<NetworkManager>();
                }
                return instance;
            }
            set { instance = value; }
        }

        private void Awake()
        {
            if (instance == null) instance = this;
        }

        public void StartMatchMaker()
        {
            matchMaker = gameObject.GetComponent<NetworkMatch>();
            if (matchMaker == null) matchMaker = gameObject.AddComponent<NetworkMatch>();
        }
    }
}
