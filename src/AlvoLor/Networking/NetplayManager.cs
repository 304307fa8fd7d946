using AlvoLor.Core;
using UnityEngine.Networking;
using UnityEngine.Networking.Match;

namespace AlvoLor.Networking
{
    /// <summary>Starts and stops the host or client; its Time is the one clock of server and clients.</summary>
    public class NetplayManager : Manager<NetplayManager>
    {
        public static float Time => UnityEngine.Time.time;

        public static void StartHost(ServerSettings settings)
        {
            SetMatchInfo(settings.MatchInfo);
            throw new System.NotImplementedException("practice match against bots");
        }

        public static void StartClient(MatchInfo matchInfo)
        {
            SetMatchInfo(matchInfo);
            throw new System.NotImplementedException("online play");
        }

        public static void Disconnect()
        {
            DisconnectImmediate();
        }

        public static void DisconnectImmediate()
        {
            if (Server.Instance == null && Client.Instance == null)
            {
                return;
            }
            throw new System.NotImplementedException("practice match against bots");
        }

        private static void SetMatchInfo(MatchInfo matchInfo)
        {
            NetworkManager.singleton.matchInfo = matchInfo;
        }
    }
}
