using System.Collections.Generic;

namespace AlvoLor.Networking
{
    public class Server
    {
        public static Server Instance { get; internal set; }

        public ServerSettings Settings { get; internal set; }
        public int MaxPlayers => Settings.MaxPlayers;
        public readonly List<ClientInfo> ClientInfos = new List<ClientInfo>();
        public readonly List<PlayerInfo> PlayerInfos = new List<PlayerInfo>();
        public readonly List<PlayerInfo> BotPlayerInfos = new List<PlayerInfo>();

        /// <summary>Switches game mode and scene for everyone, keeping players and bots.</summary>
        public void ChangeSettings(ServerSettings settings)
        {
            throw new System.NotImplementedException("online play");
        }
    }
}
