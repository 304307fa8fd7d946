/*
 * Runs contact timers and scoring on the server for destruction-style rounds. Each player gets a
 * ContactTimer when their state spawns, and the timer is dropped when they leave. It is restarted
 * on respawn, on an accepted collision between two live cars, and for the killer on a kill. Update
 * polls the timers between countdown end and round end and kills a player's pawn when their timer
 * runs out. Each restart sends the new expiry time to that player's connection as a
 * ContactTimerSyncMessage, which DestructionGameState receives. Impact damage and wrecks add to
 * the instigator's synced score.
 */
using System.Collections.Generic;
using Derby.Actors.Cars.Derby;
using Derby.Gameplay.GameModes.Derby;
using AlvoLor.Core;
using AlvoLor.Core.Commands.ConVars;
using AlvoLor.Networking;
using AlvoLor.Networking.Messages;
using AlvoLor.World.Actors.Pawns;
using AlvoLor.World.Actors.Pawns.Vehicles.Base;
using AlvoLor.World.Damage;
using UnityEngine;

namespace Derby.Gameplay.GameModes.Destruction {
    public abstract class DestructionGameMode : DerbyGameMode {
        /// <summary>
        /// Must equal the id DestructionGameState registers its handler under, or clients never
        /// receive the expiry time.
        /// </summary>
        private const short ContactTimerSyncMsgType = 2000;

        /// <summary>
        /// Static and shared by every instance. Its value seeds each new ContactTimer and is
        /// mirrored into the synced DestructionGameState.MaxContactTime.
        /// </summary>
        public static FloatConVar ConVarContactInterval = new FloatConVar("sv_maxcontacttime", 40f, "Sets the maximum time in between vehicle contacts.", ConFlags.Server, null);

        public DestructionGameState DestructionGameState { get; private set; }
        public static new DestructionGameMode Instance { get; private set; }

        public int WreckScore = 100;
        public int ScorePerDamage = 1;

        public readonly List<ContactTimer> ContactTimers = new List<ContactTimer>();
        /// <summary>
        /// Lookup index over the same timers as ContactTimers. Add and destroy keep the two
        /// collections in step.
        /// </summary>
        private readonly Dictionary<PlayerState, ContactTimer> contactTimersByPlayer = new Dictionary<PlayerState, ContactTimer>();

        protected override void Awake() {
            base.Awake();

            Instance = this;
            // The game state attached to this mode must be a DestructionGameState, or this cast
            // throws.
            DestructionGameState = (DestructionGameState)GameState;
            DestructionGameState.MaxContactTime = ConVarContactInterval.Value;
            // The convar is static, so the handler is removed in OnDestroy. Otherwise the event
            // would keep calling into a destroyed mode.
            ConVarContactInterval.OnValueChanged += OnMaxContactIntervalChanged;
        }

        protected override void OnDestroy() {
            base.OnDestroy();
            ConVarContactInterval.OnValueChanged -= OnMaxContactIntervalChanged;
        }

        protected override void Update() {
            base.Update();
            if(HasCountdownEnded && !HasRoundEnded) {
                UpdateContactTimers();
            }
        }

        /// <summary>
        /// Adds Damage times ScorePerDamage to the instigator's score, so a 12-damage hit at the
        /// default rate of 1 adds 12. Simulated events, ended rounds, dead victims and dead or
        /// uncontrolled instigators add nothing.
        /// </summary>
        protected virtual void AddImpactDamageScore(DamageEvent damageEvent) {
            if(HasRoundEnded || damageEvent.IsSimulation) {
                return;
            }

            // Check if the victim was wrecked or is in the process of being wrecked.
            if(!damageEvent.Receiver.IsAlive) {
                return;
            }

            // Check for a valid instigator DerbyCar.
            var derbyCar = damageEvent.Instigator as DerbyCar;
            if(derbyCar == null || derbyCar.Controller == null || !derbyCar.IsAlive) {
                return;
            }

            // Add the score.
            DerbyPlayerState instigator = (DerbyPlayerState)derbyCar.Controller.Player;
            // Written through NetworkScore, the synced setter, rather than Score, so clients see
            // the new total.
            instigator.NetworkScore = instigator.Score + damageEvent.Damage * ScorePerDamage;
        }

        /// <summary>
        /// Adds the flat WreckScore, 100 by default, to the killer. Deaths with no instigator award
        /// nothing.
        /// </summary>
        protected virtual void AddWreckScore(PlayerState receiver, PlayerState instigator, DeathFlags deathFlags) {
            if(HasRoundEnded) {
                return;
            }

            if(instigator != null) {
                DerbyPlayerState derbyInstigator = (DerbyPlayerState)instigator;
                derbyInstigator.NetworkScore = derbyInstigator.Score + WreckScore;
            }
        }

        /// <summary>
        /// Only deaths without an instigator can get the ContactTimer flag, and only while that
        /// player's timer reports expired. DestructionGameState.OnPlayerKilled tests this flag to
        /// pick the contact-timer notification.
        /// </summary>
        protected override void ModifyDeathFlags(PlayerState receiver, PlayerState instigator, ref DeathFlags flags) {
            // Modify death flags only if it was a self kill.
            base.ModifyDeathFlags(receiver, instigator, ref flags);
            if(instigator != null) {
                return;
            }
            ContactTimer contactTimer = GetContactTimer(receiver);
            if(contactTimer != null && contactTimer.HasExpired) {
                flags |= DeathFlags.ContactTimer;
            }
        }

        public override void RespawnPlayer(PlayerState playerState) {
            base.RespawnPlayer(playerState);
            ResetContactTimer(playerState);
        }

        protected override void OnPlayerStateSpawned(PlayerState playerState) {
            base.OnPlayerStateSpawned(playerState);
            // New timers start disabled. They run only after a ResetContactTimer call, for example
            // on respawn or on a collision.
            AddContactTimer(playerState);
        }

        protected override void OnPlayerLeft(PlayerInfo playerInfo) {
            DestroyContactTimer(playerInfo.PlayerState);
            base.OnPlayerLeft(playerInfo);
        }

        protected override void OnPlayerKilled(PlayerState receiver, PlayerState instigator, DeathFlags deathFlags = DeathFlags.None) {
            base.OnPlayerKilled(receiver, instigator, deathFlags);
            if(instigator != null) {
                ResetContactTimer(instigator);
            }
            AddWreckScore(receiver, instigator, deathFlags);
        }

        protected override void OnCarDamaged(DamageEvent damageEvent) {
            base.OnCarDamaged(damageEvent);
            AddImpactDamageScore(damageEvent);
        }

        protected override void OnVehicleCollisionAccepted(Vehicle receiver, Vehicle instigator, VehicleCollisionMessage message) {
            base.OnVehicleCollisionAccepted(receiver, instigator, message);
            if(!IsRoundInProgress) {
                return;
            }
            // Contact counts only between two live cars. Both are cast to DerbyCar, so both
            // vehicles are expected to be that type.
            if(receiver.IsAlive && instigator.IsAlive) {
                ResetContactTimer((DerbyCar)receiver);
                ResetContactTimer((DerbyCar)instigator);
            }
        }

        protected void AddContactTimer(PlayerState player) {
            ContactTimer contactTimer = new ContactTimer(player, ConVarContactInterval.Value) {
                Enabled = false
            };
            ContactTimers.Add(contactTimer);
            contactTimersByPlayer[player] = contactTimer;
        }

        protected void DestroyContactTimer(PlayerState player) {
            ContactTimer contactTimer;
            if(!contactTimersByPlayer.TryGetValue(player, out contactTimer)) {
                return;
            }
            contactTimersByPlayer.Remove(player);
            ContactTimers.Remove(contactTimer);
        }

        /// <summary>
        /// Fires each enabled, expired timer once and then disables it. It stays silent until the
        /// next reset enables it again.
        /// </summary>
        protected virtual void UpdateContactTimers() {
            if(!HasRoundStarted) {
                return;
            }
            for(int i = 0; i < ContactTimers.Count; i++) {
                ContactTimer contactTimer = ContactTimers[i];
                if(contactTimer.Enabled && contactTimer.HasExpired) {
                    OnContactTimerExpired(contactTimer.Player);
                    contactTimer.Enabled = false;
                }
            }
        }

        protected virtual void OnContactTimerExpired(PlayerState player) {
            if(!IsRoundInProgress) {
                return;
            }
            // Assumes the player has a controller. A player with no pawn is skipped, since there
            // is nothing to kill.
            Pawn pawn = player.Controller.Pawn;
            if(pawn == null) {
                return;
            }
            pawn.Die();
        }

        public ContactTimer GetContactTimer(PlayerState playerState) {
            ContactTimer result;
            return contactTimersByPlayer.TryGetValue(playerState, out result) ? result : null;
        }

        protected void ResetContactTimers() {
            for(int i = 0; i < ContactTimers.Count; i++) {
                ResetContactTimer(ContactTimers[i]);
            }
        }

        /// <summary>
        /// Cars with no controller or no player, so no entry in the timer map, are ignored.
        /// </summary>
        protected void ResetContactTimer(DerbyCar derbyCar) {
            if(derbyCar.Controller == null || derbyCar.Controller.Player == null) {
                return;
            }
            ResetContactTimer(derbyCar.Controller.Player);
        }

        protected void ResetContactTimer(PlayerState playerState) {
            ContactTimer contactTimer = GetContactTimer(playerState);
            if(contactTimer == null || contactTimer.Player == null) {
                return;
            }
            ResetContactTimer(contactTimer);
        }

        protected virtual void ResetContactTimer(ContactTimer timer) {
            // During the countdown the timer gets the seconds left until the round starts. For
            // example, RoundStartTime 100 and current time 95 give 5. After the countdown it gets
            // 0.
            float timeRemaining = HasCountdownEnded ? 0f : RoundStartTime - NetplayManager.Time;
            timer.Reset(timeRemaining);
            timer.Enabled = true;
            // Every reset is pushed to the owner right away, so the client's expiry time follows
            // each restart.
            SendContactTimer(timer.Player);
        }

        protected void SendContactTimer(PlayerState playerState) {
            ContactTimer contactTimer = GetContactTimer(playerState);
            if(contactTimer == null) {
                return;
            }

            PlayerInfo playerInfo = playerState.PlayerInfo;
            // Players with no connection have no client to send to. Their timer still runs on the
            // server.
            if(playerInfo.Connection == null) {
                return;
            }

            playerInfo.Connection.Send(ContactTimerSyncMsgType, new ContactTimerSyncMessage {
                NextExpireTime = contactTimer.ExpireTime
            });
        }

        private void OnMaxContactIntervalChanged(float oldValue, float newValue) {
            if(DestructionGameState != null) {
                DestructionGameState.MaxContactTime = newValue;
            }
        }
    }
}
