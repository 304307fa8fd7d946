/*
 * Tutorial variant of the deathmatch mode. It has no countdown, no time limit and no automatic
 * bots, and contact timers are off until switched on. It adds at most one weakened bot on request
 * and ends the round on the first kill. Switching contact timers on updates the synced flag on
 * TutorialGameState and resends every player's current expiry time.
 */
using Derby.Gameplay.GameModes.Derby;
using AlvoLor.Networking;
using AlvoLor.UI;
using AlvoLor.World.Actors.Pawns;
using UnityEngine;

namespace Derby.Gameplay.GameModes.Tutorial {
    public class TutorialGameMode : GameModes.Deathmatch.DeathmatchGameMode {
        public new static TutorialGameMode Instance { get; private set; }
        /// <summary>
        /// Hides the base GameState with a typed reference. It is null when the attached state is
        /// not a TutorialGameState.
        /// </summary>
        public static TutorialGameState GameState { get; private set; }

        public PlayerState TutorialBot { get; private set; }

        public int BotHealth = 25;
        /// <summary>
        /// Reads the synced flag from TutorialGameState. Writing it also pushes timers to clients.
        /// </summary>
        public bool AreContactTimersEnabled { get { return GameState.AreContactTimersEnabled; } set { SetContactTimersEnabled(value); } }

        protected override void Awake() {
            base.Awake();
            Instance = this;
            GameState = base.GameState as TutorialGameState;
            AreContactTimersEnabled = false;
            HasTimeLimit = false;
            BotCount = 0;
        }

        protected override float GetCountdownDuration() {
            return 0f;
        }

        protected override void UpdateContactTimers() {
            if(!AreContactTimersEnabled) {
                return;
            }
            base.UpdateContactTimers();
        }

        [ContextMenu("Add tutorial bot")]
        public void AddTutorialBot() {
            if(TutorialBot != null) {
                return;
            }
            TutorialBot = AddBot("Tutorial Opponent");
            RespawnPlayer(TutorialBot);
            // The pawn exists only after the respawn, so its health is set here, after
            // RespawnPlayer. ResetHealth applies the new MaxHealth.
            Pawn bot = TutorialBot.Controller.Pawn;
            bot.MaxHealth = BotHealth;
            bot.ResetHealth();
        }

        protected override void OnPlayerKilled(PlayerState receiver, PlayerState instigator, DeathFlags deathFlags = DeathFlags.None) {
            base.OnPlayerKilled(receiver, instigator, deathFlags);
            EndRound();
        }

        private void SetContactTimersEnabled(bool areEnabled) {
            GameState.AreContactTimersEnabled = areEnabled;

            if(areEnabled) {
                for(int i = 0; i < Players.Count; i++) {
                    // Sends each player their timer's existing expiry time. It does not restart
                    // the timers.
                    SendContactTimer(Players[i]);
                }
            }
        }

    }
}
