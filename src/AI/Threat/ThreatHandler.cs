/*
 * Keeps a threat score for other players and picks the highest as the AI's aggro target. Entries
 * come from the game mode's players at construction and are then kept in step through the player
 * joined and left events. At most once per AggroUpdateInterval, Update adds idle and low-health
 * threat, sorts the list and writes the leader's pawn transform into Owner.Target. Damage to the
 * owner's current pawn adds threat toward the instigating car's player. OnDestroy must be called
 * to release the event handlers.
 */
using System;
using System.Collections.Generic;
using Derby.Gameplay.GameModes.Derby;
using AlvoLor.World.Actors;
using AlvoLor.World.Controlling;
using AlvoLor.World.Damage;
using UnityEngine;
using AlvoLor.Networking;
using AlvoLor.World.Actors.Pawns;
using Derby.Actors.Cars.Derby;
using AlvoLor.Gameplay.GameType;
using Derby.Gameplay.GameModes.Destruction;

namespace Derby.AI.Threat {
    /// <summary>
    ///     Implements player aggro behaviour using threat levels. Players with the highest threat value get aggro'd by the AI,
    ///     meaning the AI will attack them.
    /// </summary>
    public class ThreatHandler {
        /// <summary>
        /// Seconds between aggro updates; it also scales each per-update threat gain, so the
        /// generation values below are rates per second.
        /// </summary>
        public float AggroUpdateInterval = 1;

        /// <summary>
        /// Threat per second added to a player with no recent contact, before the profile
        /// multiplier.
        /// </summary>
        public float IdleThreatGeneration = 10;

        /// <summary>
        /// Health fraction at or below which a player draws extra threat; for example, 25 of 100
        /// health qualifies because the check only skips values above it.
        /// </summary>
        public float LowHealthThreatGenerationThresholdNormalized = 0.25f;

        public float LowHealthThreatGeneration = 5;

        public float DamageToThreatRatio = 1f;

        /// <summary>
        /// After each aggro update this list is ordered from highest to lowest threat; it holds the
        /// same objects as threatsByPlayer.
        /// </summary>
        public readonly List<ThreatInfo> Threats = new List<ThreatInfo>();

        public bool ClearThreatOnRespawn = true;

        private float lastAggroUpdateTime;

        /// <summary>
        /// AddThreat and RemoveThreat update this map and Threats together, so the two stay in
        /// step.
        /// </summary>
        private readonly Dictionary<PlayerState, ThreatInfo> threatsByPlayer;

        public ThreatHandler(DerbyAiPlayer owner) {
            Owner = owner;
            threatsByPlayer = new Dictionary<PlayerState, ThreatInfo>();

            BindEvents();

            var gameMode = DerbyGameMode.Instance;

            if (gameMode != null) {
                for (int i = 0; i < gameMode.Players.Count; i++) {
                    var player = gameMode.Players[i];

                    if (player == owner.PlayerState) {
                        continue;
                    }
                    
                    AddThreat(player);
                }
            }

            // Runs immediately, so a target is chosen without waiting for the first interval.
            UpdateAggro();
        }

        public DerbyAiPlayer Owner { get; private set; }

        public PlayerState Aggro { get; private set; }

        public void OnDestroy() {
            UnbindEvents();
        }

        public void Update() {
            // Don't update unless enough time passed
            if (Time.time - lastAggroUpdateTime < AggroUpdateInterval) {
                return;
            }

            lastAggroUpdateTime = Time.time;

            UpdateAggro();
        }

        private void UpdateThreats() {
            for (int i = 0; i < Threats.Count; i++) {
                UpdateThreat(Threats[i]);
            }
        }

        private void UpdateThreat(ThreatInfo threat) {
            var pawn = threat.Target.Controller.Pawn;

            // Players without a living pawn drop to zero threat and sort to the bottom until they
            // respawn and build threat again.
            if (pawn == null || !pawn.IsAlive) {
                threat.Threat = 0;
                return;
            }

            // If still in idle, increase threat
            UpdateIdleThreatGeneration(threat);

            // If the player is low on health, increase threat
            UpdateLowHealthThreatGeneration(threat);
        }

        private void UpdateIdleThreatGeneration(ThreatInfo threat) {
            var gamemode = DestructionGameMode.Instance;

            if (gamemode == null) {
                return;
            }

            // Example: 0.25 remaining contact time gives 0.75 idling; with IdleThreatGeneration
            // 10, multiplier 1 and interval 1, threat rises by ceil(7.5) = 8.
            var contactTimer = gamemode.GetContactTimer(threat.Target);
            float contactedRecentlyNormalized = contactTimer.RemainingTimeNormalized;

            float idleThreatMultiplier = Owner.Profile.IdlerThreatGenerationMultiplier;

            float idlingNormalized = 1f - contactedRecentlyNormalized;
            float threatGeneration = idlingNormalized * IdleThreatGeneration * idleThreatMultiplier;

            // Rounding up means any nonzero idling adds at least 1 threat per update.
            threat.Threat += Mathf.CeilToInt(AggroUpdateInterval * threatGeneration);
        }

        private void UpdateLowHealthThreatGeneration(ThreatInfo threat) {
            var pawn = threat.Target.Controller.Pawn;

            if (pawn == null) {
                return;
            }

            // Clamped so that health above the maximum or below zero still lands between 0 and 1.
            float healthNormalized = Mathf.Clamp01((float) pawn.Health / (float) pawn.MaxHealth);

            if (healthNormalized > LowHealthThreatGenerationThresholdNormalized) {
                return;
            }

            float lowHealthThreatMultiplier = Owner.Profile.LowHealthThreatGenerationMultiplier;
            // Example: the default 5 with interval 1 and a multiplier of 1.5 adds ceil(7.5) = 8
            // per update.
            threat.Threat += Mathf.CeilToInt(AggroUpdateInterval * (LowHealthThreatGeneration * lowHealthThreatMultiplier));
        }

        private void UpdateAggro() {
            if (Threats.Count == 0) {
                return;
            }

            // Update threat info
            UpdateThreats();

            // Sort from high to low
            Threats.Sort((p1, p2) => p2.Threat.CompareTo(p1.Threat));

            // List.Sort is not stable, so players with equal threat keep no guaranteed order.
            var newAggro = Threats[0].Target;

            if (newAggro != Aggro) {
                SetAggro(newAggro);
            }
            
            // Target is refreshed even when aggro is unchanged, so a respawned pawn is picked up
            // and a missing pawn clears the target.
            var pawn = Aggro.Controller.Pawn;
            Owner.Target = pawn != null ? pawn.Transform : null;
        }

        private void BindEvents() {
            var gameState = DerbyGameState.Instance;

            if (gameState != null) {
                gameState.OnPlayerJoined += OnPlayerJoined;
                gameState.OnPlayerLeft += OnPlayerLeft;
            }
            else {
                Debug.LogWarning(
                    "Could not hook threat events because no derby game state could be found.");
            }

            var controller = Owner.PlayerState.Controller;
            controller.OnPossessPawn += OnPawnChanged;

            // A pawn already possessed is hooked as if it had just been possessed; this runs
            // before any threats exist, so the reset has nothing to touch yet.
            if (controller.Pawn != null) {
                OnPawnChanged(controller.Pawn, null);
            }
        }

        private void UnbindEvents() {
            var gameState = DerbyGameState.Instance;

            if (gameState != null) {
                gameState.OnPlayerJoined -= OnPlayerJoined;
                gameState.OnPlayerLeft -= OnPlayerLeft;
            }

            if (Owner.PlayerState != null) {
                var controller = Owner.PlayerState.Controller;
                controller.OnPossessPawn -= OnPawnChanged;

                if (controller.Pawn != null) {
                    controller.Pawn.OnDamaged -= OnDamaged;
                }
            }
        }

        private ThreatInfo AddThreat(PlayerState player) {
            // Returns null for the owner and the existing entry for a known player, so a player
            // never gets two entries.
            if (player == Owner.PlayerState) {
                return null;
            }

            ThreatInfo threat;

            if (threatsByPlayer.TryGetValue(player, out threat)) {
                return threat;
            }

            var newThreat = new ThreatInfo(player);
            threatsByPlayer[player] = newThreat;
            Threats.Add(newThreat);

            return newThreat;
        }

        public void ClearThreats() {
            for (int i = 0; i < Threats.Count; i++) {
                var threat = Threats[i];
                // Scores are reset to a random 0 to 9 rather than to 0, which gives them a small
                // random spread for the next sort.
                threat.Threat = UnityEngine.Random.Range(0, 10);
            }
        }

        private void RemoveThreat(PlayerState player) {
            ThreatInfo threat;

            if (!threatsByPlayer.TryGetValue(player, out threat)) {
                return;
            }

            threatsByPlayer.Remove(player);
            Threats.Remove(threat);
        }

        public bool TryGetThreat(PlayerState player, out ThreatInfo threat) {
            return threatsByPlayer.TryGetValue(player, out threat);
        }

        private void OnPawnChanged(Pawn newPawn, Pawn oldPawn) {
            if (oldPawn != null) {
                // Moving the damage handler from the old pawn to the new one keeps threat tracking
                // on whichever pawn the owner controls.
                oldPawn.OnDamaged -= OnDamaged;
            }

            if (newPawn != null) {
                newPawn.OnDamaged += OnDamaged;
            }

            if (ClearThreatOnRespawn) {
                ClearThreats();
            }
        }

        public void OnDamaged(DamageEvent damageEvent) {
            if (damageEvent.IsSimulation) {
                return;
            }

            // The player that dealt damage
            var otherCar = damageEvent.Instigator as DerbyCar;

            if (otherCar == null || otherCar.Controller == null) {
                return;
            }

            var player = otherCar.Controller.Player;

            ThreatInfo threat;

            if (!threatsByPlayer.TryGetValue(player, out threat)) {
                // An unknown attacker is added on its first hit; AddThreat returns null when the
                // instigator is the owner's own player.
                threat = AddThreat(player);
            }

            if (threat == null) {
                return;
            }

            float receivedDamageMultiplier = Owner.Profile.ReceivedDamageToThreatMultiplier;
            // Example: 23 damage with ratio 1 and multiplier 0.5 gives ceil(11.5) = 12 threat.
            int threatIncrease = Mathf.CeilToInt(DamageToThreatRatio * damageEvent.Damage * receivedDamageMultiplier);
            threat.Threat += threatIncrease;
        }

        private void OnPlayerJoined(PlayerState player) {
            AddThreat(player);
        }

        private void OnPlayerLeft(PlayerState player) {
            RemoveThreat(player);
        }

        private void SetAggro(PlayerState newAggro) {
            Aggro = newAggro;
            // Here only a DerbyCar pawn sets the target; UpdateAggro reassigns Target from any
            // pawn type straight afterwards.
            var pawn = Aggro.Controller.Pawn as DerbyCar;
            Owner.Target = pawn != null ? pawn.Transform : null;
        }
    }
}
