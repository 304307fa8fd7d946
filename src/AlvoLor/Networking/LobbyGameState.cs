using System;
using AlvoLor.Gameplay.GameType;
using AlvoLor.Networking.Lobby.UI;
using AlvoLor.UI;
using UnityEngine.Networking;

namespace AlvoLor.Networking
{
    /// <summary>
    /// The lobby's game state: opens the lobby menu on each client and tells it of the match
    /// countdown.
    /// </summary>
    public class LobbyGameState : GameState
    {
        [SyncVar] private float matchStartTime;
        [SyncVar(hook = "SetMatchStarting")] private bool isMatchStarting;

        public bool IsMatchStarting => isMatchStarting;
        public float MatchStartTime => matchStartTime;

        public event Action<bool, float> OnMatchStartingChanged;

        /// <summary>
        /// The lobby menu opens on each client once the lobby has started (on a host, after the
        /// game mode's Awake).
        /// </summary>
        private void Start()
        {
            if (isClient)
            {
                ActivateLobbyMenu();
            }
        }

        protected virtual LobbyMenu ActivateLobbyMenu()
        {
            return MenuManager.ActivateMenu<LobbyMenu>();
        }

        /// <summary>
        /// Server: the countdown starts or stops (both fields replicate, bits 1 and 2).
        /// </summary>
        internal void SetMatchStarting(bool isStarting, float startTime)
        {
            matchStartTime = startTime;
            SetDirtyBit(3u);
            SetMatchStarting(isStarting);
        }

        private void SetMatchStarting(bool isStarting)
        {
            isMatchStarting = isStarting;
            if (OnMatchStartingChanged != null)
            {
                OnMatchStartingChanged(isStarting, matchStartTime);
            }
        }
    }
}
