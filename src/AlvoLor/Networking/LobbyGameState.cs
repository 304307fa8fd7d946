using System;
using AlvoLor.Gameplay.GameType;
using AlvoLor.Networking.Lobby.UI;
using AlvoLor.UI;

namespace AlvoLor.Networking
{
    /// <summary>The lobby's game state: opens the lobby menu on each client and tells it of the match countdown.</summary>
    public class LobbyGameState : GameState
    {
        public bool IsMatchStarting { get; private set; }
        public float MatchStartTime { get; private set; }

        public event Action<bool, float> OnMatchStartingChanged;

        public override void OnStartClient()
        {
            base.OnStartClient();
            ActivateLobbyMenu();
        }

        protected virtual LobbyMenu ActivateLobbyMenu()
        {
            return MenuManager.ActivateMenu<LobbyMenu>();
        }

        internal void SetMatchStarting(bool isStarting, float matchStartTime)
        {
            IsMatchStarting = isStarting;
            MatchStartTime = matchStartTime;
            OnMatchStartingChanged?.Invoke(isStarting, matchStartTime);
        }
    }
}
