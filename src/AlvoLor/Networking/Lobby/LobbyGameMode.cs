/*
 * Runs the lobby on the server. StartMatchCountdown fixes a start time on the shared
 * NetplayManager clock and replicates it through LobbyGameState. A coroutine waits until that time
 * and then hands PendingServerSettings to Server.ChangeSettings. CanMatchStart is recomputed
 * whenever the start state changes or a player finishes joining or leaves, and the host's start
 * button reads it.
 */
using System.Collections;
using AlvoLor.Gameplay.GameType;
using AlvoLor.Networking.Tools;

namespace AlvoLor.Networking.Lobby
{
    /// <summary>
    /// Server side of the lobby: counts ready players and, after a countdown, switches to
    /// PendingServerSettings.
    /// </summary>
    public class LobbyGameMode : GameMode
    {
        private const float DefaultCountdown = 5f;

        /// <summary>
        /// Hides the base Instance. It is set in Awake and read by LobbyMenu on the host.
        /// </summary>
        public static new LobbyGameMode Instance { get; private set; }
        /// <summary>
        /// Must hold the next match's settings before the countdown ends, because they are passed
        /// on as they are.
        /// </summary>
        public static ServerSettings PendingServerSettings;

        public bool IsMatchStarting { get; private set; }
        public bool HasMatchStarted { get; private set; }
        public bool CanMatchStart { get; private set; }

        protected override void Awake()
        {
            base.Awake();
            Instance = this;
        }

        public void StartMatchCountdown()
        {
            StartMatchCountdown(DefaultCountdown);
        }

        /// <summary>
        /// Ignored while a countdown is running or after the match has started. Example: at Time 12
        /// with a duration of 5, startTime is 17.
        /// </summary>
        public virtual void StartMatchCountdown(float countdownDuration)
        {
            if (IsMatchStarting || HasMatchStarted)
            {
                return;
            }
            IsMatchStarting = true;
            float startTime = NetplayManager.Time + countdownDuration;
            LobbyGameState lobbyGameState = GameState as LobbyGameState;
            if (lobbyGameState != null)
            {
                lobbyGameState.SetMatchStarting(true, startTime);
            }
            // Runs after IsMatchStarting is set, so CanMatchStart becomes false and the start
            // button is disabled during the countdown.
            EvaluateMatchStartPossible();
            StartCoroutine(StartMatchAt(startTime));
        }

        private IEnumerator StartMatchAt(float startTime)
        {
            yield return NetworkTools.WaitForTimeReached(startTime);
            IsMatchStarting = false;
            HasMatchStarted = true;
            EvaluateMatchStartPossible();
            Server.ChangeSettings(PendingServerSettings);
        }

        protected virtual void EvaluateMatchStartPossible()
        {
            // Bots are not counted. Example: with only a bot joined, GetTotalReadyPlayers(false)
            // is 0 and the match cannot start.
            CanMatchStart = !IsMatchStarting && !HasMatchStarted && GetTotalReadyPlayers(false) > 0;
        }

        public int GetTotalReadyPlayers(bool includeBots)
        {
            int count = 0;
            for (int i = 0; i < Players.Count; i++)
            {
                PlayerState player = Players[i];
                // Players still joining are never counted, even when includeBots is true.
                if (player.HasFinishedJoining && (includeBots || !player.IsBot))
                {
                    count++;
                }
            }
            return count;
        }

        protected override void OnPlayerFinishedJoining(PlayerInfo playerInfo)
        {
            base.OnPlayerFinishedJoining(playerInfo);
            EvaluateMatchStartPossible();
        }

        protected override void OnPlayerLeft(PlayerInfo playerInfo)
        {
            base.OnPlayerLeft(playerInfo);
            EvaluateMatchStartPossible();
        }
    }
}
