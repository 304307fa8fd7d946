using AlvoLor.Gameplay.GameType;
using UnityEngine.Networking.Match;

namespace AlvoLor.Networking
{
    /// <summary>
    /// A value type: copies are edited apart (the return to lobby relies on it).
    /// </summary>
    public struct ServerSettings
    {
        public string Name;
        public GameMode GameMode;
        public string Scene;
        public int MaxPlayers;
        public string Password;
        public bool IsPrivate;
        public MatchInfo MatchInfo;

        /// <summary>
        /// A game without a matchmaking match (practice, tutorial).
        /// </summary>
        public bool IsLanGame => MatchInfo == null;

        public static ServerSettings GetDefault()
        {
            return new ServerSettings { Name = string.Empty, Password = string.Empty, MaxPlayers = 6 };
        }
    }
}
