/*
 * Server lobby logic on top of LobbyGameMode. It fills public lobbies with bots and auto-starts a
 * match countdown when enough humans are present. It uses a longer intermission countdown when
 * players come back from a finished match. It also reports through an event whenever the "can
 * start with bots" state changes. The static flags are set from outside; Awake reads
 * IsReturningFromGameplay once and clears it.
 */
using System;
using Derby.Gameplay.GameModes.Derby;
using AlvoLor.Networking;
using UnityEngine.Networking;
using AlvoLor.Networking.Lobby;
using AlvoLor.Core.Commands.ConVars;
using AlvoLor.Utility.Attributes;
using UnityEngine.SceneManagement;

namespace Derby.Gameplay.GameModes.Lobby {
    public class DerbyLobbyGameMode : LobbyGameMode {
        public static new DerbyLobbyGameMode Instance { get; private set; }
        public bool CanStartWithBots { get; private set; }
        public static bool AutoStart = true;
        public static bool AutoAddBots = true;

        private const float IntermissionTime = 20f;

        public static bool IsReturningFromGameplay;
        private bool isInIntermission;

        /// <summary>
        /// Raised only when CanStartWithBots actually changes value, with the new value.
        /// </summary>
        public event Action<bool> OnCanStartWithBotsChanged;

        public static bool AutoStartPrivate;

        protected override void Awake() {
            base.Awake();
            Instance = this;

            // Intermission only if more than 1 player
            int humanPlayers = Server.PlayerInfos.Count - Server.BotPlayerInfos.Count;
            isInIntermission = IsReturningFromGameplay && humanPlayers > 1;
            // Cleared so that a later lobby load is not treated as a return from gameplay unless
            // the flag is set again.
            IsReturningFromGameplay = false;

            // Set bot count
            DerbyGameMode.BotCount = Server.Settings.IsPrivate ? 0 : -1;
        }

        protected override void Update() {
            base.Update();
            // Ignore for clients
            if(!NetworkServer.active) {
                return;
            }

            // Add bots
            if(AutoAddBots && !Server.Settings.IsPrivate) {
                // Called every server frame while the lobby is below MaxPlayers.
                if(Server.PlayerInfos.Count < Server.MaxPlayers) {
                    DerbyGameMode.AddBots();
                }
            }

            // Start game on intermission
            if(AutoStart && isInIntermission && !IsMatchStarting && HumanPlayers.Count > 1) {
                // && binds tighter than ||, so this means "public, or private with
                // AutoStartPrivate". It is the same test StartMatchCountdown uses.
                if(AutoStartPrivate && Server.Settings.IsPrivate || !Server.Settings.IsPrivate) {
                    StartMatchCountdown();
                }
            }
        }

        protected override void OnPlayerFinishedJoining(PlayerInfo playerInfo) {
            base.OnPlayerFinishedJoining(playerInfo);
            if(IsMatchStarting || HasMatchStarted) {
                return;
            }
            if(AutoStart) {
                if(GetTotalReadyPlayers(true) > 1 && CanMatchStart) {
                    if(AutoStartPrivate && Server.Settings.IsPrivate || !Server.Settings.IsPrivate) {
                        // Requests a 5-second countdown. During intermission the override below
                        // replaces it with IntermissionTime.
                        StartMatchCountdown(5f);
                    }
                }
            }
        }

        public override void StartMatchCountdown(float countdownDuration) {
            if(isInIntermission) {
                if(!Server.Settings.IsPrivate || AutoStartPrivate) {
                    // Intermission always uses the 20-second IntermissionTime, whatever duration
                    // the caller asked for.
                    countdownDuration = IntermissionTime;
                }
            }
            base.StartMatchCountdown(countdownDuration);
        }

        protected override void EvaluateMatchStartPossible() {
            base.EvaluateMatchStartPossible();
            bool canStartBeforeWasSet = CanStartWithBots;
            // Starting with bots needs at least one free slot for a bot. A full lobby turns
            // CanStartWithBots off even when CanMatchStart is true.
            bool isFull = Players.Count == AlvoLor.Networking.Server.Instance.MaxPlayers;
            CanStartWithBots = CanMatchStart && !isFull;
            if(canStartBeforeWasSet != CanStartWithBots) {
                if(OnCanStartWithBotsChanged != null) {
                    OnCanStartWithBotsChanged(CanStartWithBots);
                }
            }
        }
    }
}
