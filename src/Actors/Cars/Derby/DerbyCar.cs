/*
 * Runs a derby car's nitro boost, its contact damage and a record of who damaged it last. Awake
 * fills the nitro and subscribes to the base car's damage and vehicle-collision events. Update
 * drains nitro and pushes the car while the boost input is held. On the server, a collision with
 * another DerbyCar can damage this car and then raise OnHitOpponent on the attacker. Every damage
 * event this car receives from another car, except simulated ones, is stored for
 * TryGetRecentHitInstigator.
 */
using AlvoLor.World.Actors;
using AlvoLor.World.Actors.Pawns.Vehicles.Base;
using AlvoLor.World.Actors.Pawns.Vehicles.Cars.Default;
using AlvoLor.World.Damage;
using AlvoLor.World.Damage.Impacts;
using Derby.Actors.Cars.Derby.Components;
using UnityEngine;
using UnityEngine.Networking;

namespace Derby.Actors.Cars.Derby {
    /// <summary>
    /// The derby car: identity for the garage, tuning values, nitro, impact damage and who hit it
    /// last.
    /// </summary>
    public class DerbyCar : Car {
        public delegate void HitOpponentHandler(DerbyCar self, DerbyCar receiver, DamageEvent damageEvent);

        public string Id;
        public bool IsDeveloperCar;
        public float AttackDamageMultiplier = 1f;
        public float MaxNitroTime = 10f;
        public float NitroAcceleration = 8f;
        public float RecentHitWindow = 5f;
        public float MinImpactSpeed = 2f;
        public float DamagePerImpactSpeed = 1.5f;

        public event HitOpponentHandler OnHitOpponent;

        private DerbyCarVisuals visuals;
        private DerbyCar recentHitInstigator;
        /// <summary>
        /// Starting at negative infinity makes Time.time minus this infinite, so no instigator is
        /// reported before the first real hit.
        /// </summary>
        private float recentHitTime = float.NegativeInfinity;

        public float NitroTimeLeft { get; private set; }

        public bool IsNitroActive { get; private set; }

        protected override void Awake() {
            base.Awake();
            // NitroTimeLeft starts at MaxNitroTime, so a new car has a full boost.
            ResetNitro();
            visuals = GetComponent<DerbyCarVisuals>();
            OnDamaged += RememberHit;
            OnCollidedWithVehicle += OnHitByVehicle;
        }

        public void ResetNitro() {
            NitroTimeLeft = MaxNitroTime;
        }

        /// <summary>
        /// The last car that damaged this one within RecentHitWindow seconds.
        /// </summary>
        public bool TryGetRecentHitInstigator(out DerbyCar instigator) {
            // Example: a hit at 8 s, read at 12 s with a 5 s window, gives 4 ≤ 5, so the attacker
            // is returned; read at 14 s, it gives 6, so null.
            instigator = Time.time - recentHitTime <= RecentHitWindow && recentHitInstigator != null ? recentHitInstigator : null;
            return instigator != null;
        }

        /// <summary>
        /// Raises OnHitOpponent on this (attacking) car.
        /// </summary>
        public void NotifyHitOpponent(DerbyCar receiver, DamageEvent damageEvent) {
            if (OnHitOpponent != null) {
                OnHitOpponent(this, receiver, damageEvent);
            }
        }

        protected override void Update() {
            base.Update();
            // Nitro runs only while input is enabled, the boost input is held, the car is alive
            // and boost time is left; once NitroTimeLeft reaches 0 it stays off until ResetNitro.
            bool nitro = Controller != null && Controller.InputEnabled && Controller.ControllerInput.Speed && IsAlive && NitroTimeLeft > 0f;
            if (nitro) {
                NitroTimeLeft = Mathf.Max(0f, NitroTimeLeft - Time.deltaTime);
                if (Rigidbody != null) {
                    // ForceMode.Acceleration ignores the car's mass, so every car gets the same
                    // push per Update.
                    Rigidbody.AddForce(transform.forward * NitroAcceleration, ForceMode.Acceleration);
                }
            }
            IsNitroActive = nitro;
            if (visuals != null) {
                visuals.SetNitroEffectEnabled(nitro);
            }
        }

        /// <summary>
        /// On the server: the car that drove harder into the contact deals impact damage to this
        /// one.
        /// </summary>
        private void OnHitByVehicle(Vehicle receiver, Vehicle inflicter, ActorCollision collision) {
            var attacker = inflicter as DerbyCar;
            // Only the server deals contact damage, and only between two live derby cars.
            if (attacker == null || !NetworkServer.active || !IsAlive || !attacker.IsAlive) {
                return;
            }
            var toThis = collision.Normal;
            float attackerSpeed = attacker.Rigidbody != null ? Vector3.Dot(attacker.Rigidbody.velocity, toThis) : 0f;
            float ownSpeed = Rigidbody != null ? Vector3.Dot(Rigidbody.velocity, -toThis) : 0f;
            int damage = Impact.GetDamage(collision.RelativeVelocity, toThis, MinImpactSpeed, DamagePerImpactSpeed, attacker.AttackDamageMultiplier);
            // The attacker's speed along the normal is compared with this car's speed against it.
            // Example: 10 against 3 lets the attacker deal damage; 3 against 10 deals none here,
            // so one contact damages at most one side.
            if (attackerSpeed <= ownSpeed || damage <= 0) {
                return;
            }
            var damageEvent = new DamageEvent(this, attacker, damage);
            // The damage is applied before the attacker's OnHitOpponent is raised.
            ApplyDamage(damageEvent);
            attacker.NotifyHitOpponent(this, damageEvent);
        }

        private void RememberHit(DamageEvent damageEvent) {
            var instigator = damageEvent.Instigator as DerbyCar;
            // Simulated damage and damage from this car itself do not replace the recorded
            // attacker.
            if (!damageEvent.IsSimulation && instigator != null && instigator != this) {
                recentHitInstigator = instigator;
                recentHitTime = Time.time;
            }
        }
    }
}
